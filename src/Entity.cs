/*
 * Scene-graph node for game objects: each entity is also the list of its child entities, and
 * Update and Render walk that tree depth-first, first handing the entity to its current Behavior
 * and then recursing into the children. Collisions are forwarded to the Behavior. OnAddToWorld and
 * OnRemoveFromWorld register or unregister the collider and track whether the entity is live.
 * Position starts from the descriptor's tile coordinates and is checked against the cave grid by
 * CheckPitFall and SnapToGridPosition.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
public class Entity : List<Entity>
{
    protected Transform     transform = new Transform();
    /// <summary>
    /// Top of the chain this entity hangs under; it stays null until the entity is added as a
    /// child.
    /// </summary>
    protected Entity        Root;
    protected Entity        Parent;
    protected Collider      collider;
    protected Behavior      behavior;
    protected Vector3       vMoveDir = Vector3.Zero;
    protected Vector3       vFaceDir = new Vector3( -1f, 0f, 0f );
    protected Vector3       vDestFaceDir = new Vector3( -1f, 0f, 0f );
    protected EntityDesc    desc;
    protected bool          bInWorld;

    public int              OwnerID = -1;

    public EntityDesc       Desc
    {
        get { return desc; }
    }
    public Behavior Behavior
    {
        get { return behavior; }
    }
    public Transform Transform
    {
        get { return transform; }
        set { transform = value; }
    }
    public Collider Collider
    {
        // The old collider is unregistered before the new one is registered, and assigning null
        // only unregisters.
        set
        {
            if ( null != collider )
            {
                collider.RemoveCollider();
            }
            collider = value;
            if ( null != collider )
            {
                collider.AddCollider();
            }
        }
        get { return collider; }
    }
    public Vector3 MoveDir
    {
        get { return vMoveDir; }
        set { vMoveDir = value; }
    }
    public Vector3 FaceDir
    {
        get { return vFaceDir; }
        set { vFaceDir = value; }
    }
    public Vector3 DestFaceDir
    {
        get { return vDestFaceDir; }
        set { vDestFaceDir = value; }
    }
    public bool InWorld
    {
        get { return bInWorld; }
    }

    public Entity( EntityDesc entityDesc )
    {
        desc = entityDesc;
        // Tile coordinates scale to world units: x and z by the tile size, y by 32, so tile (2, 0,
        // 3) starts at (2*sizeTile, 0, 3*sizeTile).
        this.Transform.Position = new Vector3( (float)entityDesc.x * CaveData.sizeTile, (float)entityDesc.y * 32f,
            (float)entityDesc.z * CaveData.sizeTile );
    }

    ~Entity()
    {
        SetBehavior( null );
    }
    public new void Add( Entity childItem )
    {
        // A child of a rootless entity gets that entity as its root; deeper children inherit its
        // root, so Root names the top of the chain as it stood when the child was added.
        childItem.Parent = this;
        if ( null == Root )
        {
            childItem.Root = this;
        }
        else
        {
            childItem.Root = Root;
        }
        base.Add( childItem );
    }
    public void SetBehavior( Behavior b )
    {
        // The old behavior learns its successor and the new one learns its predecessor, so both
        // ends of a switch can react; either may be null.
        if ( null != behavior )
        {
            behavior.End( b );
        }

        Behavior lastBehavior = behavior;
        behavior = b;

        if ( null != behavior )
        {
            behavior.Start( lastBehavior );
        }
    }
    public virtual void Update( TimeSpan time, TimeSpan elapsedTime )
    {
        if ( null != behavior )
        {
            behavior.Update( time, elapsedTime );
        }

        // do children
        foreach ( Entity child in this )
        {
            child.Update( time, elapsedTime );
        }
    }
    public virtual void Render( EntityRenderer renderer )
    {
        if ( null != this.Behavior )
        {
            if ( this.Behavior.IsRendered() )
            {
                this.Behavior.Render( renderer );
            }
        }

        foreach ( Entity child in this )
        {
            child.Render( renderer );
        }
    }
    public virtual void HandleCollision( Collider collider, Vector3 pt1, Vector3 pt2 )
    {
        if ( null != behavior )
        {
            behavior.HandleCollision( collider, pt1, pt2 );
        }
    }
    public virtual void OnAddToWorld()
    {
        bInWorld = true;
        if ( null != collider )
        {
            collider.AddCollider();
        }
    }
    public virtual void OnRemoveFromWorld()
    {
        bInWorld = false;
        if ( null != collider )
        {
            collider.RemoveCollider();
        }
    }
    public bool CheckPitFall()
    {
        int     iTileX = 0;
        int     iTileZ = 0;
        CaveInGame.GameData.CaveData.GetTilePosition( ref iTileX, ref iTileZ, this.Transform.Position );

        CaveTile    t = CaveInGame.GameData.CaveData.GetTile( iTileX, iTileZ );

        if ( null != t )
        {
            // Only a tile whose type bits equal Pit can swallow the entity, and its NoFall flag
            // exempts it; a null tile counts as no pit.
            if ( ( t.flags & CaveTiles.TypeMask ) == CaveTiles.Pit )
            {
                if ( ( t.flags & CaveTiles.Flag_NoFall ) != 0 )
                {
                    return false;
                }
                return true;
            }
        }
        return false;
    }
    public void SnapToGridPosition( float y )
    {
        Vector3     vPos = this.Transform.Position;
        // Rewrites the descriptor's x and z with the tile under the entity, then moves to that
        // tile's world position with the height replaced by y.
        CaveInGame.GameData.CaveData.GetTilePosition( ref this.Desc.x, ref this.Desc.z, vPos );
        CaveInGame.GameData.CaveData.GetWorldPosition( this.Desc.x, this.Desc.z, ref vPos );
        vPos.Y = y;
        this.Transform.Position = vPos;
    }
    public void UpdateTransformToFacing()
    {
        // Yaw is atan2(X, Z), measured from +Z toward +X; the default facing (-1, 0, 0) gives
        // atan2(-1, 0) = -π/2.
        Quaternion      quat = Quaternion.CreateFromAxisAngle( Vector3.Up, (float)Math.Atan2( FaceDir.X, FaceDir.Z ) );
        transform.Rotation = quat;        
    }
};
}
