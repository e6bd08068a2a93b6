using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    /// <summary>
    /// This is the behavior used by pit tiles when they are unsafe (may collapse).
    /// </summary>
    public class Behavior_PitTileUnSafe : Behavior
    {
        const int k_iDefaultStableMin = 1;
        const int k_iDefaultStableMax = 2;

        const float k_fDefaultShakeMinTime = 0.25f;
        const float k_fDefaultShakeTime = 0.25f;

        const float k_fCollisionExtent = 15.0f;

        float m_fShakeTime;

        /// <summary>
        /// While this is above zero the tile is shaking and ignores new hits. It is cleared only by
        /// Update.
        /// </summary>
        float m_fShakeTimeLeft = 0f;
        /// <summary>
        /// The number of hits the tile survives. Each hit that starts a shake uses one, and once it
        /// reaches zero the tile crumbles after its last shake ends.
        /// </summary>
        int m_iStableCount = k_iDefaultStableMin;

        float m_fShakePhase = 0f;

        Vector3 m_vOriginalPos;
        Vector3 m_vOffset;

        /// <summary>
        /// This is the basic initialisation for the pitTileUnSafe behavior
        /// </summary>
        /// <param name="e">This is the entity that refer to the behavior</param>
        public Behavior_PitTileUnSafe(Entity e)
            : base(e)
        {
            Entity.Collider = new Collider
                (
                    Entity,
                    new Vector3(k_fCollisionExtent, k_fCollisionExtent, k_fCollisionExtent)
                );

            // A zero iParam1 falls back to one hit, so a default tile crumbles after the first
            // shake.
            if (Entity.Desc.iParam1 == 0)
            {
                m_iStableCount = k_iDefaultStableMin;
            }
            else
            {
                m_iStableCount = Entity.Desc.iParam1;
            }

            if (Entity.Desc.fParam2 == 0f)
            {
                // A random time between the min and max shake constants. Both are 0.25, so the
                // result is always 0.25 unless fParam2 supplies a value.
                m_fShakeTime =
                    ((float)CaveInGame.GameData.Random.NextDouble() * (k_fDefaultShakeTime - k_fDefaultShakeMinTime)) + k_fDefaultShakeMinTime;
            }
            else
            {
                m_fShakeTime = Entity.Desc.fParam2;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~Behavior_PitTileUnSafe()
        {
        }
		
	    public override void Start(Behavior lastBehavior)
		{
			// The tile is snapped to the grid before its position is captured below, so the shake
			// centers on the grid cell.
			Entity.SnapToGridPosition(0f);//PitTUnsafe so immediately after it has fallen it gets a collapse!
			
			// this stops other tiles being generated underneath us
			CaveInGame.GameData.CaveData.SetNoFall(Entity.Desc.x, Entity.Desc.z, true);
			
			// probably not needed
			CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, false);

	        // The resting position is captured once; each shake frame offsets from this point
	        // rather than from the current position.
	        m_vOriginalPos = new Vector3( Entity.Transform.Position.X, Entity.Transform.Position.Y, Entity.Transform.Position.Z );
	        m_vOffset = new Vector3(2f, 4f, 2f);
		}
	
		/// <summary>
        /// This deals with the ending of the behavior
        /// </summary>
        /// <param name="nextBehavior">This is the next behavior, or null if there is none</param>
		public override void End(Behavior nextBehavior)
		{		
			// unlock
			CaveInGame.GameData.CaveData.SetNoFall(Entity.Desc.x, Entity.Desc.z, false);
			CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, true);
			
			base.End(nextBehavior);
		}

        /// <summary>
        /// Shakes the tile while a shake runs, and crumbles it once its hits are used up
        /// </summary>
        /// <param name="time">This is the time in game time</param>
        /// <param name="elapsedTime">This is the elapsedtime to last update</param>
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (m_fShakeTimeLeft > 0f)
            {
                // The phase wraps at 1 and advances 16 cycles per second. The amplitude fades
                // linearly to zero as the time left runs out, so the tile ends exactly back at its
                // original position. For example, with 0.125 s of 0.25 s left the offset is at
                // most (1, 2, 1).
                m_fShakePhase += (float)elapsedTime.TotalSeconds * 16f;
                if (m_fShakePhase >= 1.0f)
                {
                    m_fShakePhase -= 1.0f;
                }

                m_fShakeTimeLeft -= (float)elapsedTime.TotalSeconds;
                m_fShakeTimeLeft = Math.Max(0f, m_fShakeTimeLeft);

                Entity.Transform.Position = m_vOriginalPos +
                    (m_vOffset * (float)Math.Cos(m_fShakePhase * 2.0f * (float)Math.PI) * m_fShakeTimeLeft / k_fDefaultShakeTime);
            }
            else
            {
                // Crumbling waits for the shake to finish, so the last hit still shows a full
                // shake.
                if (m_iStableCount <= 0)
                {
                    // The collider and behavior are dropped before the entity is removed. The
                    // position read afterwards for the event is still the tile's last position.
                    Entity.Collider = null;
                    Entity.SetBehavior(null);
                    CaveInGame.GameData.RemoveEntity(Entity);
					
					BasicEventColor eventArgs = new BasicEventColor("RockCrumble", Entity.Transform.Position, Color.White);
			        CaveInGame.GameData.Event(eventArgs);
                }
            }
        }

        /// <summary>
        /// If the pit tiles collides with an entity it shakes until it collapses or is reset.
        /// </summary>
		/// <param name="collider">the entity it collided with</param>
		/// <param name="pt1">this is the start point of the collision</param>
		/// <param name="pt2">this is the end point of the collision</param>
        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Triggers never shake the tile. A shaking or already spent tile also ignores further
            // hits.
            if (!(collider.Entity is Trigger) && m_fShakeTimeLeft <= 0f && m_iStableCount > 0)
            {
                // A rock that is still moving does not count as a hit; only a rock that has come
                // to rest (idle) uses up a stable count.
                if(collider.Entity is Rock && !(collider.Entity.Behavior is Behavior_RockIdle))
				{
					return;// ONLY SHAKE on stabilize!
				}
				m_iStableCount--;
				
                m_fShakeTimeLeft = m_fShakeTime;

                Vector3 position = new Vector3(Entity.Transform.Position.X, 0f, Entity.Transform.Position.Z);
                BasicEvent e = new BasicEvent("RockDust", position, "");
                CaveInGame.GameData.Event(e);
            }
        }
    }
}
