/*
 * Keeps a use-point entity 60 units behind a rock thrower's turret and lets a miner take control
 * of that thrower through it. While the thrower is free and the point is not blocked, two particle
 * emitters (beams and a ring) mark the spot. They are registered and unregistered through
 * "AddEmitter" and "RemoveEmitter" events. Update repositions the point each frame, counts down
 * any block, and starts or stops the effect to match. A collision with a Rock or a Collapse blocks
 * use for about a second. UserTrigger hands both the miner and the thrower to their in-use
 * behaviors.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_TriggerRockThrowerUse : Behavior_TriggerBased
    {
        private RockThrower m_RockThrower;
        ParticleEmitter m_ParticleEmitter;
        ParticleEmitter m_ParticleEmitter2;
        /// <summary>
        /// Seconds left in the current block. HandleCollision sets it and Update counts it down.
        /// </summary>
        float m_fBlockedTime = 0;
        /// <summary>
        /// Stays true until an Update finds the timer at zero or below, so it clears one frame
        /// after the countdown ends.
        /// </summary>
        bool m_bBlocked = false;

        public Behavior_TriggerRockThrowerUse(Entity e, RockThrower rt) : base(e)
        {
            m_RockThrower = rt;
        }

        /// <summary>
        /// Unregisters any emitters still live if End never ran.
        /// </summary>
        ~Behavior_TriggerRockThrowerUse()
        {
            EndEffect();
        }

        /// <summary>
        /// Clears any block left over from an earlier activation.
        /// </summary>
        public override void Start(Behavior lastBehavior)
        {
            m_fBlockedTime = 0;
            m_bBlocked = false;

            base.Start(lastBehavior);
        }

        public override void End(Behavior nextBehavior)
        {
            // Removes the emitters so they do not outlive the behavior.
            EndEffect();
            base.End(nextBehavior);
        }

        /// <summary>
        /// Builds two emitters at the current point, each from a pair of particle templates. The
        /// beam emitter's templates sit 24 units apart on X and Z around the point. The ring
        /// emitter's templates sit 1 unit apart and are raised 0.1.
        /// </summary>
        public void StartEffect()
        {
            Vector3 pos = Entity.Transform.Position;
            Particle p0a = new Particle(
                new Vector3(
                    pos.X - 24, 
                    pos.Y + 0, 
                    pos.Z - 24), 
                    5.0f, 0.65f, 
                    new Vector4(0.9f, 0.6f, 0.1f, 1.0f), new Vector4(0.9f, 0.6f, 0.1f, 0.0f),
                    new Vector3(0,1,0) * 80

                );
            Particle p1a = new Particle(
                new Vector3(
                    pos.X + 24, 
                    pos.Y + 0, 
                    pos.Z + 24), 
                    10.5f, 1.0f, 
                    new Vector4(0.9f, 0.6f, 0.1f, 1.0f), new Vector4(0.9f, 0.6f, 0.1f, 0.0f),
                    new Vector3(0, 1, 0)  * 80
                );
            m_ParticleEmitter = new ParticleEmitter(null, ParticleType.Beams, 9999999, 0.01f, p0a, p1a);
            SpecialFXEvent fxEvent = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(fxEvent);

            Particle p0b = new Particle(
            new Vector3(
                pos.X - 1, 
                pos.Y + 0.1f, 
                pos.Z - 1), 
                60.0f, 0.25f, 
                new Vector4(1.0f, 0.0f, 0.0f, 1.0f), new Vector4(1.0f, 0.0f, 0.0f, 0.0f),
                new Vector3(0, 1, 0) * 60
            );
            Particle p1b = new Particle(
            new Vector3(
                pos.X + 1,
                pos.Y + 0.1f, 
                pos.Z + 1), 
                82.0f, 0.5f, 
                new Vector4(1.0f, 0.5f, 0.0f, 1.0f), new Vector4(1.0f, 0.5f, 0.0f, 0.0f),
                new Vector3(0, 1, 0) * 80
            );
            m_ParticleEmitter2 = new ParticleEmitter(null, ParticleType.Ring, 9999999, 0.05f, p0b, p1b);
            SpecialFXEvent fxEvent2 = new SpecialFXEvent("AddEmitter", m_ParticleEmitter2);
            CaveInGame.GameData.Event(fxEvent2);
        }

        /// <summary>
        /// Each emitter is unregistered once and then nulled, so repeat calls, from End, Update or
        /// the finalizer, do nothing.
        /// </summary>
        public void EndEffect()
        {
            if (m_ParticleEmitter != null)
            {
                SpecialFXEvent fxEvent = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
                CaveInGame.GameData.Event(fxEvent);
                m_ParticleEmitter = null;
            }
            if (m_ParticleEmitter2 != null)
            {
                SpecialFXEvent fxEvent = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter2);
                CaveInGame.GameData.Event(fxEvent);
                m_ParticleEmitter2 = null;
            }
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Set up the location to be in the opposite direction of the point.
            Vector3 v = m_RockThrower.GetTurretDirection();
            // For example, a direction of (1,0,0) with the thrower at (100,0,50) puts the point at
            // (40,0,50).
            v = v * -60.0f;
            v = v + m_RockThrower.Transform.Position;
            Entity.Transform.Position = v;

            // A collision every frame keeps resetting the timer to 1, so the point stays blocked
            // for as long as the contact lasts.
            if (m_fBlockedTime > 0)
            {
                m_fBlockedTime -= (float)elapsedTime.TotalSeconds;
            }
            else
            {
                m_bBlocked = false;
            }

            // Only the first emitter is checked, because StartEffect and EndEffect always create
            // and clear both together.
            if (!m_bBlocked && !m_RockThrower.InUse && m_ParticleEmitter == null)
            {
                StartEffect();
            }
            else if (m_RockThrower.InUse || m_bBlocked)
            {
                if (m_ParticleEmitter != null)
                {
                    EndEffect();
                }
            }
            base.Update(time, elapsedTime);
        }

        public override bool IsRendered()
        {
            // The marker is hidden while a miner is using the thrower.
            return !m_RockThrower.InUse;
        }

        public override void Render(EntityRenderer renderer)
        {
            renderer.AddRenderTask(RenderTypes.LocationX, Entity.Desc, Entity.Transform.Matrix);
        }
        /// <summary>
        /// Nothing happens on an automatic trigger; use only starts through UserTrigger.
        /// </summary>
        public override void OnTrigger()
        {
        }
        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // The as-casts serve only as type tests: a Rock or a Collapse overlapping the point
            // blocks it.
            if (collider.Entity as Rock != null || collider.Entity as Collapse != null)
            {
                m_bBlocked = true;
                m_fBlockedTime = 1;
            }
        }

        /// <summary>
        /// Ignored while blocked or in use. Otherwise the triggering entity switches to the miner
        /// rock-thrower behavior, and the thrower is given that entity cast to Miner, which is null
        /// if it is not a Miner.
        /// </summary>
        public override void UserTrigger(Entity e)
        {
            if (m_bBlocked || m_RockThrower.InUse)
                return;
            e.SetBehavior(new Behavior_MinerRockThrower(e, m_RockThrower));
            m_RockThrower.SetBehavior(new Behavior_RockThrowerInUse(m_RockThrower, e as Miner));
        }
    }
}
