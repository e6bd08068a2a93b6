/*
 * Marks a pit tile as one that can be stood on. While this behavior is active, Start flags the
 * grid cell at the entity's descriptor x,z as no-fall and clears its no-drop flag, and End puts
 * both flags back the other way. The constructor gives the entity a cube collider, but collisions
 * have no effect.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for Behavior_PitTileSafe.cs.
    /// </summary>
    public class Behavior_PitTileSafe : Behavior
    {
        private const float k_fCollisionExtent = 15f;

		public Behavior_PitTileSafe( Entity e )
            : base(e)
		{

            // All three extents equal k_fCollisionExtent, so the collider has the same size on
            // every axis.
            Entity.Collider = new Collider(Entity,
                                        new Vector3(k_fCollisionExtent, k_fCollisionExtent, k_fCollisionExtent));



		}
        ~Behavior_PitTileSafe()
        {
    
        }
     
        public override void Start(Behavior lastBehavior)
        {
            CaveInGame.GameData.CaveData.SetNoFall(Entity.Desc.x, Entity.Desc.z, true);
            CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, false);
            Entity.SnapToGridPosition(0f);
        }

        public override void End(Behavior nextBehavior)
        {
            // Reversing both flags before base.End means the cell is no longer treated as safe
            // once another behavior takes over.
            CaveInGame.GameData.CaveData.SetNoFall(Entity.Desc.x, Entity.Desc.z, false);
            CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, true);
            base.End(nextBehavior);
        }
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            

            base.Update(time, elapsedTime);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {

            
        }
    }
}
