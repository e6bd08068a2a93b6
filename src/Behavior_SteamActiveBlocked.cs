/*
 * Holds a steam vent in a blocked state while a rock rests on it. Start sets a 16-radius sphere
 * collider and registers a long-lived smoke emitter through an event. End unregisters the emitter
 * and drops the collider. Update counts down the time passed in, and HandleCollision clears the
 * unblocked flag whenever a rock touches. If no rock has touched since the previous Update, the
 * vent returns to the active state with its remaining time.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    public class Behavior_SteamActiveBlocked : Behavior
    {
        public Behavior_SteamActiveBlocked(Entity e, float fTimer)
            : base(e)
        {
            Entity.SnapToGridPosition(32.0f);
            m_fTimer = fTimer;
        }

        ~Behavior_SteamActiveBlocked()
        {
        }

        protected void ReleaseParticle()
        {
            if (m_ParticleEmitter != null)
            {
                SpecialFXEvent se = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
                CaveInGame.GameData.Event(se);
                m_ParticleEmitter = null;
            }
        }

        public override void Start(Behavior lastBehavior)
        {
            // Start snaps again with 0, after the constructor's snap with 32.
            Entity.SnapToGridPosition(0);
            Entity.Collider = Collider.CreateSphereCollider(Entity, 16.0f);

            // Releasing any earlier emitter first keeps a repeated Start from leaving the old
            // emitter registered.
            ReleaseParticle();

            Vector3 pos = Entity.Transform.Position;

            Particle p1 = new Particle(new Vector3(pos.X - 1, pos.Y + 12, pos.Z - 1),
                40.0f, 0.2f,
                new Vector4(1.0f, 1.0f, 1.0f, 1.0f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
                new Vector3(-1, 0.2f, -1) * 160);

            Particle p2 = new Particle(new Vector3(pos.X + 1, pos.Y + 12, pos.Z + 1),
                60.0f, 0.4f,
                new Vector4(1.0f, 1.0f, 1.0f, 1.0f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
                new Vector3(1, 0.2f, 1) * 200);

            m_ParticleEmitter = new ParticleEmitter(null, ParticleType.Smoke, 9999999, 0.025f, p1, p2);

            SpecialFXEvent se = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(se);
        }

        public override void End(Behavior nextBehavior)
        {
            ReleaseParticle();

            Entity.Collider = null;

            base.End(nextBehavior);
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            m_fTimer -= (float)(elapsedTime.TotalSeconds);

            // When the timer has expired and no rock touched, both SetBehavior calls run in the
            // same Update, and the SteamActive call comes second.
            if (m_fTimer <= 0)
            {
	            Entity.SetBehavior(new Behavior_SteamInActive(Entity));
            }

            // Pop up again if not blocked
            if (m_bUnBlocked) {
                Entity.SetBehavior(new Behavior_SteamActive(Entity, m_fTimer));
            }
            // The flag is set only after the check, so a rock collision before the next Update can
            // clear it again. It starts false, so the first Update never pops the vent up.
            m_bUnBlocked = true;
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Rock)
            {
                m_bUnBlocked = false;
            }
        }

        #region MemberVariables

        float m_fTimer;
        bool m_bUnBlocked;

        ParticleEmitter m_ParticleEmitter;
        #endregion
    }
}
