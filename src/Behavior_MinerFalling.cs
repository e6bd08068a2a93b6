/*
 * Runs an entity's fall. On start it snaps the entity to the grid at height 0 and raises a player
 * death event and a world fall event. Each update then sinks the entity and shrinks it until it
 * passes the cave's maximum tile depth, when the behavior is detached and the entity removed.
 * Collisions are ignored for the whole fall.
 */
using System;

using Microsoft.Xna.Framework;


namespace CaveIn
{
    public class Behavior_MinerFalling : Behavior
    {
        public Behavior_MinerFalling(Entity e) : base(e) 
        {
        }
        ~Behavior_MinerFalling()
        {
        }

        public override void Start(Behavior lastBehavior)
        {
            // The argument 0 is the height used for the snap, so the descent in Update begins from
            // that level.
            Entity.SnapToGridPosition(0);         

            // send player death event
            BasicEventInt e = new BasicEventInt("PlayerDeath", Entity.OwnerID);
            // The death event carries the entity's owner ID so listeners can tell whose miner
            // fell.
            CaveInGame.GameData.Event( e );

            // send fall event to the world
            Vector3 pos = Entity.Transform.Position;
            BasicEvent evt = new BasicEvent("MinerFall", pos, "");
            CaveInGame.GameData.Event(evt);
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (Entity.Collider == null)
            {
                // Without a collider the fall is not animated: the behavior is cleared and the
                // entity removed in the same frame.
                Entity.SetBehavior(null);
                CaveInGame.GameData.RemoveEntity(Entity);
            }
            else
            {
                // move down
                Vector3 Pos = Entity.Transform.Position;
                // Sinks at 1000 units per second of elapsed time; a 1/60 s frame lowers Y by about
                // 16.7.
                Pos.Y -= (float)elapsedTime.TotalSeconds * 1000.0f;
                Entity.Transform.Position = Pos;

                // This range is non-empty only when maxTileDepth is negative. Scale runs from
                // 0.333 just below 0 down to 0 at maxTileDepth; halfway down, Y/max is 0.5, giving
                // 0.1665.
                if((Entity.Transform.Position.Y < 0) && (Entity.Transform.Position.Y >= CaveData.maxTileDepth))
                {
                    // scale down
                    float fScale = (1.0f-(Entity.Transform.Position.Y / CaveData.maxTileDepth))*0.333f;

                    Vector3 vScale = Entity.Transform.Scale;
                    vScale.X = fScale;
                    vScale.Y = fScale;
                    vScale.Z = fScale;
                    Entity.Transform.Scale = vScale;
                    
                }
                else if(Entity.Transform.Position.Y < CaveData.maxTileDepth)
                {
                    // DEAD
                    Entity.SetBehavior(null);
                    CaveInGame.GameData.RemoveEntity(Entity);
                }
            }
        }    
    
        /// <summary>
        /// Empty, so no contact alters the descent.
        /// </summary>
        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // nothing can stop a fall

            // just fall through
        }
    }
}
