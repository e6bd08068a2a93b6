/*
 * Moves a rock along a fixed direction until something stops it. HandleCollision either swaps
 * behaviors at once or only sets flags, and Update reads those flags on a later call. Update acts
 * in a set order: it first checks for a pit fall, then acts on a wall hit, then emits dust, moves
 * and rotates the rock, and stops it at the cave bounds. The pusher flag is cleared at the end of
 * every Update, so it reflects only collisions reported since the previous Update.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
	public class Behavior_RockRollFast : Behavior
	{
        public Behavior_RockRollFast(Entity e, Vector3 _vDir)
			: base(e) { vDir = _vDir; }

		~Behavior_RockRollFast() { }

		public override void Start(Behavior lastBehavior)
		{
			Entity.SnapToGridPosition(FullSize);
			base.Start(lastBehavior);
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			if (Entity.CheckPitFall())
			{
				Entity.SetBehavior(new Behavior_RockFalling(Entity, Entity.Transform.Position.Y));
				return;
			}
			else if (bHitWall)
			{
				// A wall hit while a pusher trigger is touching leaves the rock idle instead of
				// crumbling it.
				if (bPusherHit)
				{
					Entity.SetBehavior(new Behavior_RockIdle(Entity));
				}
				else
				{
                    Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                }

				return;
			}

            // Emit rock dust + rotate
			fEmit += (float)(elapsedTime.TotalSeconds);
            // Frame time accumulates until it passes a quarter second, and then one dust event is
            // sent. Resetting to zero discards any overshoot.
            if (fEmit > 0.25f)
            {
                Vector3 position = new Vector3(Entity.Transform.Position.X,
                                                0.0f,
                                                Entity.Transform.Position.Z);
                BasicEvent msg = new BasicEvent("RockDust", position, "");
                CaveInGame.GameData.Event(msg);
                fEmit = 0.0f;
            }

			// The displacement is direction × tile size × 3 × seconds, so a unit-length vDir
			// covers three tiles per second.
			Entity.MoveDir = vDir * CaveData.sizeTile * k_fRockRollFastSpeed * (float)(elapsedTime.TotalSeconds);
            Vector3 newPos = Entity.Transform.Position;
            newPos += Entity.MoveDir;
            
            // Rotate
            Vector3 vDistance = newPos - Entity.Transform.Position;
            // The rotation angle is the distance moved divided by 32, and vDir's Z and negated X
            // select the two rotation axes. A standing rock therefore does not turn.
            float rot = vDistance.Length() / 32.0f;
            Entity.Transform.PreRotate(rot * vDir.Z, 0.0f, -rot * vDir.X);

            // Collision in relation to level boundaries
            float positionXBoundary = Entity.Collider.Extents.X * 0.5f;
            float positionZBoundary = Entity.Collider.Extents.Z * 0.5f;
            // Half the collider extents keep the rock inside the cave. If the new position would
            // cross an edge, the rock is not moved that frame and turns idle with a RockHit event
            // instead.
            if ((newPos.X < positionXBoundary) ||
                (newPos.Z < positionZBoundary) ||
                (newPos.X > CaveInGame.GameData.CaveData.CaveSizeX * CaveData.sizeTile - positionXBoundary) ||
                (newPos.Z > CaveInGame.GameData.CaveData.CaveSizeZ * CaveData.sizeTile - positionZBoundary))
			{
				Entity.SetBehavior(new Behavior_RockIdle(Entity));

                // Event "RockHit"
                BasicEventColor hitEvent = new BasicEventColor("RockHit", newPos, EntityRenderer.ColorById[Entity.Desc.iParam4]);
                CaveInGame.GameData.Event(hitEvent);
			}
			else
			{
				Entity.Transform.Position = newPos;
			}

            // Reset until the next pusher collision
            bPusherHit = false;
		}

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // The check on the current behavior keeps a miner already dying from having its death
            // behavior restarted.
            if (collider.Entity is Miner && !(collider.Entity.Behavior is Behavior_MinerDeath))
            {
                collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
                Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                return;
            }

            if (collider.Entity is Steam)
                return;

            if (collider.Entity is Diamond)
                return;

            // A collider with no entity is treated as level geometry.
            if (collider.Entity == null || collider.Entity is Rock || collider.Entity is Collapse || collider.Entity is RockThrower)
            {
                // A rock with iParam4 9 crumbles any rock it hits whose iParam4 is not 9.
                // Otherwise it just stops as idle.
                if (Entity.Desc.iParam4 == 9)
                {
                    if (collider.Entity is Rock && collider.Entity.Desc.iParam4 != 9)
                    {
                        collider.Entity.SetBehavior(new Behavior_RockCrumble(collider.Entity));
                        return;
                    }
                    Entity.SetBehavior(new Behavior_RockIdle(Entity));
                    return;
                }

                // Any other rock crumbles on hitting an entity. Hitting level geometry only sets
                // bHitWall, which the next Update handles.
                if (collider.Entity != null)
                {
                    Entity.SetBehavior(new Behavior_RockCrumble(Entity));
                    return;
                }

                bHitWall = true;
                return;
            }

            if (collider.Entity is Trigger && collider.Entity.Behavior is Behavior_TriggerPusher)
            {
                bPusherHit = true;
            }
        }

        #region MemberVariables

        Vector3 vDir = new Vector3(0.0f, 0.0f, 1.0f);
        const float k_fRockRollFastSpeed = 3.0f;

        float fEmit = 0.0f;

        bool bHitWall = false;
        bool bPusherHit = false;


        #endregion MemberVariables
    }
}
