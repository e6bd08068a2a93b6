/*
 * Collectible world object that bobs, bounces or stays still, spins when not static, and can
 * expire. Update counts down a finite life, flickers through the last second and removes the item
 * at zero. It then moves the item by its float type and keeps the first particle emitter at its
 * position. The first collision with a Miner marks the item touched and calls OnTouched, which
 * drops the collider. Particle emitters are registered and unregistered through SpecialFX events.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
public class Item : Entity
{
    /// <summary>
    /// Sentinel life meaning the item never expires; any other value counts down in seconds.
    /// </summary>
    public const float      LifeInfinite = -1f;
    public const float      StandardItemLife = 12f;

    #region Private Members
    ParticleEmitter         m_ParticleEmitter;
    ParticleEmitter         m_ParticleEmitter2;
    float                   m_fLife = LifeInfinite;
    ItemFloatType           m_eFloatType = ItemFloatType.Bobbing;
    /// <summary>
    /// Seconds left in the current hidden flicker; SkipDraw is true while this is positive.
    /// </summary>
    float                   m_fSkipDraw;
    float                   m_fNextSkip;
    bool                    m_bTouched;
    float                   m_fParam;
    float                   m_fVel;
    #endregion

    #region Public Members
    public float            Life
    {
        get { return m_fLife; }
        set { m_fLife = value; }
    }
    public ItemFloatType    ItemFloatType
    {
        get { return m_eFloatType; }
        set { m_eFloatType = value; }
    }
    public bool             SkipDraw
    {
        get { return m_fSkipDraw > 0f; }
    }
    public bool             Touched
    {
        get { return m_bTouched; }
    }
    public ParticleEmitter  ParticleEmitter
    {
        get { return m_ParticleEmitter; }
    }
    public ParticleEmitter  ParticleEmitter2
    {
        get { return m_ParticleEmitter2; }
    }
    #endregion
    public Item( EntityDesc entityDesc ) :
        base( entityDesc )
    {
        // Writing the field rather than the Collider property leaves the collider unregistered
        // until OnAddToWorld adds it.
        collider = Collider.CreateStandardCollider( this );
        collider.Static = true;
    }
    public Item( EntityDesc entityDesc, bool bCollider ) : 
        base( entityDesc )
    {
        if ( bCollider )
        {
            collider = Collider.CreateStandardCollider( this );
            collider.Static = true;
        }
    }
    public virtual void OnFlickerFromWorld()
    {
    }
    public virtual void OnTouched( Miner m )
    {
        // Needs a collider; after the collider is dropped the item no longer takes part in
        // collisions.
        collider.RemoveCollider();
        collider = null;
    }
    public override void OnAddToWorld()
    {
        base.OnAddToWorld();
    }
    public override void OnRemoveFromWorld()
    {
        // Passing nulls only unregisters the current emitters, so their effects end when the item
        // leaves the world.
        AddParticleEmitters( null, null );
        base.OnRemoveFromWorld();
    }
    public void AddParticleEmitters( ParticleEmitter emit1, ParticleEmitter emit2 )
    {
        // Old emitters are removed before new ones are added, so a second call replaces rather
        // than accumulates; either argument may be null.
        if ( null != m_ParticleEmitter )
        {
            SpecialFXEvent      e = new SpecialFXEvent( "RemoveEmitter", m_ParticleEmitter );
            CaveInGame.GameData.Event( e );
            m_ParticleEmitter = null;
        }
        if ( null != m_ParticleEmitter2 )
        {
            SpecialFXEvent      e = new SpecialFXEvent( "RemoveEmitter", m_ParticleEmitter2 );
            CaveInGame.GameData.Event( e );
            m_ParticleEmitter2 = null;
        }
        if ( null != emit1 )
        {
            m_ParticleEmitter = emit1;
            SpecialFXEvent          e = new SpecialFXEvent( "AddEmitter", emit1 );
            CaveInGame.GameData.Event( e );
        }
        if ( null != emit2 )
        {
            m_ParticleEmitter2 = emit2;
            SpecialFXEvent          e = new SpecialFXEvent( "AddEmitter", emit2 );
            CaveInGame.GameData.Event( e );
        }
    }    
    public override void Update( TimeSpan time, TimeSpan elapsedTime )
    {
        float   fFrameTime = (float)elapsedTime.TotalSeconds;

        if ( m_fLife != LifeInfinite )
        {
            m_fLife -= fFrameTime;
            if ( m_fLife <= 0 )
            {
                CaveInGame.GameData.RemoveEntity( this );
                return;
            }
            // Flickers only in the final second, and the hidden spans and gaps shrink with the
            // remaining life: at 0.8 s left the item hides for 0.08 s, then waits 0.2 s.
            // m_fNextSkip starts at 0, so the first flicker fires as soon as life drops under 1.
            if ( m_fLife < 1 )
            {
                if ( m_fSkipDraw > 0 )
                {
                    m_fSkipDraw -= fFrameTime;
                }
                else
                {
                    m_fNextSkip -= fFrameTime;
                    if ( m_fNextSkip <= 0 )
                    {
                        m_fSkipDraw = m_fLife * 0.1f;
                        m_fNextSkip = m_fLife * 0.25f;
                        OnFlickerFromWorld();
                    }
                }
            }
        }

        Vector3     vPos = this.Transform.Position;
        
        switch ( m_eFloatType )
        {
        case ItemFloatType.Bobbing:
            m_fParam += fFrameTime * 2f;
            while ( m_fParam > MathHelper.TwoPi )
            {
                m_fParam -= MathHelper.TwoPi;
            }

            // Height swings 8 either side of 16, from 8 to 24, with one cycle every π seconds at 2
            // radians per second.
            float       fBob = (float)( Math.Cos( m_fParam ) * 8 );
            vPos = this.Transform.Position;
            vPos.Y = 16f + fBob;

            break;

        case ItemFloatType.Gravity:
            // Velocity falls by 8 per second but is added to the height once per frame. At the
            // floor of 16 it resets to an upward 4, so the item keeps bouncing.
            m_fVel -= fFrameTime * 8f;
            vPos.Y += m_fVel;
            if ( vPos.Y < 16f )
            {
                vPos.Y = 16f;
                m_fVel = 4f;
            }
            break;

        case ItemFloatType.Static:
            break;
        }
        if ( null != m_ParticleEmitter )
        {
            m_ParticleEmitter.MinParticle.Position = vPos;
            m_ParticleEmitter.MaxParticle.Position = vPos;
        }
        if ( ItemFloatType.Static != m_eFloatType )
        {
            // A moving item spins half a turn per second about the vertical axis.
            this.Transform.PreRotate( 0f, (float)( Math.PI * fFrameTime ), 0f );
        }
        this.Transform.Position = vPos;

        base.Update( time, elapsedTime );
    }
    public override void Render( EntityRenderer renderer )
    {
        if ( ! this.Touched )
        {
            // Until the item is touched, its shadow is placed at ground height directly under it.
            Matrix      shadow = Matrix.CreateTranslation( this.Transform.Position.X, 0f, this.Transform.Position.Z );
            renderer.AddRenderTask( RenderTypes.Shadow, this.Desc, shadow );
        }
        base.Render( renderer );
    }
    public override void HandleCollision( Collider collider, Vector3 pt1, Vector3 pt2 )
    {
        // Only a Miner's first contact triggers OnTouched; every collision still reaches the
        // behavior.
        if ( collider.Entity is Miner )
        {
            if ( ! m_bTouched )
            {
                m_bTouched = true;
                OnTouched( collider.Entity as Miner );
            }
        }

        base.HandleCollision( collider, pt1, pt2 );
    }
};
}
