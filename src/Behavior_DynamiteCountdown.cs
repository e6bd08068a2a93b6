/*
 * Counts down a placed dynamite entity and turns it into an explosion. Start snaps the entity to
 * the grid, makes it opaque and spawns a danger trigger eight times the explosion radius around
 * its tile. End removes that trigger, so the danger zone lasts only while this behavior is active.
 * Update subtracts frame time from a three-second timer. When the timer runs out, it clears the
 * behavior, removes the entity, broadcasts explode, camera-shake and cave-quake events, and spawns
 * an explosion trigger on the same tile.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    public class Behavior_DynamiteCountdown : Behavior
    {
		public Behavior_DynamiteCountdown(Entity e)
            : base(e) { }

		~Behavior_DynamiteCountdown() { }

		public override void Start(Behavior lastBehavior)
		{
            Entity.SnapToGridPosition(18);

            // Start requires the entity to be a Dynamite; for any other type the cast yields null.
            Dynamite d = Entity as Dynamite;
			d.Transparent = false;

            CreateDangerTrigger();
        }
        public override void End(Behavior nextBehavior) 
        {
            RemoveDangerTrigger();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			// The timer drops by the frame's seconds, so at 60 frames per second the default 3.0
			// runs out after about 180 updates.
			m_fTimer -= (float)(elapsedTime.TotalSeconds);

			if (m_fTimer <= 0.0f)
			{
				// The entity's position is still read after the behavior is cleared and the entity
				// is removed, so the event and the explosion trigger use the dynamite's last
				// position.
				Entity.SetBehavior(null);

                CaveInGame.GameData.RemoveEntity(Entity);

				// Event "Dynamite explode"
                BasicEvent msg = new BasicEvent("Dynamite Explode", Entity.Transform.Position, "");
                CaveInGame.GameData.Event(msg);

                Event shakeEvent = new Event("CameraShake");
                CaveInGame.GameData.Event(shakeEvent);

                Event cavequake = new Event("CaveQuake");
                CaveInGame.GameData.Event(cavequake);

				CreateExplosionTrigger();
			}
		}

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2) { }

		internal void CreateExplosionTrigger()
		{
			EntityDesc explosionTrigger = new EntityDesc();
			explosionTrigger.type = EntityType.Trigger_Explosion;
            // GetTilePosition writes the tile indices straight into the descriptor's x and z by
            // reference, so the trigger lands on the dynamite's tile.
            CaveInGame.GameData.CaveData.GetTilePosition(ref explosionTrigger.x, ref explosionTrigger.z, Entity.Transform.Position);
			explosionTrigger.y = 0;

			// Size, trigger passes, repeatDelay
			explosionTrigger.fParam1 = FullSize;// Size of the explosion (radius)
            explosionTrigger.fParam2 = 1.0f;// Repeat delay
            explosionTrigger.fParam3 = 0;			// default trigger
            explosionTrigger.iParam4 = 1;			// trigger type:  explosion trigger

            CaveInGame.GameData.CreateEntity(explosionTrigger);
		}

        internal void CreateDangerTrigger()
        {
            EntityDesc dangerTrigger = new EntityDesc();
            dangerTrigger.type = EntityType.Trigger_Danger;
            CaveInGame.GameData.CaveData.GetTilePosition(ref dangerTrigger.x, ref dangerTrigger.z, Entity.Transform.Position);
            dangerTrigger.y = 0;

            // Size, trigger passes, repeatDelay
            dangerTrigger.fParam1 = FullSize * 8.0f;// Size of the radius
            dangerTrigger.fParam2 = 1.0f;// Repeat delay
            dangerTrigger.fParam3 = 0;			// default trigger
            dangerTrigger.fParam4 = 0;

            // The danger trigger is kept so RemoveDangerTrigger can delete it later; the explosion
            // trigger is not stored.
            m_DangerEntity = CaveInGame.GameData.CreateEntity(dangerTrigger);
        }

        internal void RemoveDangerTrigger()
        {
            // The null check and reset make a second call do nothing.
            if (m_DangerEntity != null)
            {
                CaveInGame.GameData.RemoveEntity(m_DangerEntity);
                m_DangerEntity = null;
            }
        }

        #region MemberVariables

        Entity m_DangerEntity = null;// Entity for the trigger that covers the dynamite's danger zone
        float m_fTimer = 3.0f;// Countdown until the explosion

		#endregion MemberVariables
	}
}
