/*
 * Walks a miner in a fixed direction at one tile per second and keeps it on the ground plane. The
 * constructor stores a normalized copy of the direction and also sets the entity's move and face
 * directions. Start switches the miner to a looping walk animation, and each Update moves the
 * entity from its current position. Collisions are ignored.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for Behavior_MinerExit
    /// </summary>
    public class Behavior_MinerExit : Behavior
    {

        Vector3 m_vDir;
        

		public Behavior_MinerExit( Entity e, Vector3 moveDir)
            : base(e)
		{

            e.MoveDir = moveDir;
            // The normalized copy drives movement, so MoveDir keeps the length it was given while
            // the walk speed stays fixed.
            m_vDir = new Vector3(moveDir.X, moveDir.Y, moveDir.Z);
            m_vDir.Normalize();

            e.FaceDir = new Vector3(m_vDir.X, m_vDir.Y, m_vDir.Z);
            

		}
        ~Behavior_MinerExit()
        {
    
        }
     
        public override void Start(Behavior lastBehavior)
        {
            // The hard cast requires the entity to be a Miner, because the walk animation is set
            // through Miner members.
            Miner miner = Entity as Miner;
            miner.SetAnimation("Walk", true);
            miner.AnimationPlayer.AnimationSpeed = 1.0f;

            base.Start(lastBehavior);
            
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {

            Vector3 vMove = new Vector3(CaveData.sizeTile, 0, CaveData.sizeTile);

            // Multiplying component by component scales X and Z by sizeTile and drops any Y. For
            // example, direction (1,0,0) moves sizeTile units per second along X.
            vMove *= m_vDir;

            // Base new position on the old position, velocity, and the amount of time passed.
            Vector3 newPosition = Entity.Transform.Position;
            newPosition += vMove * (float)elapsedTime.TotalSeconds;
            // Y is forced to zero so the miner stays on the floor whatever its position was
            // before.
            newPosition.Y = 0;
            
            Entity.Transform.Position = newPosition;

        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            
        }


    }
}
