/*
 * Spawns a spinning, bobbing extra-life pickup, drawn as a helmet, with two particle emitters. A
 * miner who touches it gains a life and removes it. The emitters are registered through
 * "AddEmitter" events when the pickup enters the world and withdrawn through "RemoveEmitter"
 * events when it leaves.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class ExtraLife : Entity
    {
        /// <summary>
        /// Kept so that OnRemoveFromWorld can send the same instances back in "RemoveEmitter"
        /// events; both are nulled afterwards.
        /// </summary>
        private ParticleEmitter m_ParticleEmitter = null, m_ParticleEmitter2 = null;
        /// <summary>
        /// Bob phase in radians, kept within 0 to 2π.
        /// </summary>
        private float m_fParam;

        public ExtraLife(EntityDesc entityDesc)
            : base(entityDesc)
        {
            // Gives the entity the standard collider so that HandleCollision receives miners.
            this.collider = Collider.CreateStandardCollider(this);

        }

        public override void OnAddToWorld()
        {
            base.OnAddToWorld();

            Vector3 vPos = this.Transform.Position;
            // The velocity vectors are multiplied by 0, so these OneUP particles do not drift.
            Particle v1 = new Particle(new Vector3(vPos.X - 1, vPos.Y + 0.1f, vPos.Z - 1),
                70, 0.1f, new Vector4(0.9f, 0.6f, 0.1f, 1), new Vector4(0.9f, 0.6f, 0.1f, 0), new Vector3(-1, 0, -1) * 0);

            Particle v2 = new Particle(new Vector3(vPos.X + 1, vPos.Y + 0.1f, vPos.Z + 1),
                80, 0.25f, new Vector4(0.9f, 0.6f, 0.1f, 1), new Vector4(0.9f, 0.6f, 0.1f, 0), new Vector3(1, 10, 1) * 0);

            m_ParticleEmitter = new ParticleEmitter(null, ParticleType.OneUP, 9999999f, 0.02f, v1, v2);
            SpecialFXEvent e = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(e);

            vPos = this.Transform.Position;
            // A second emitter of Beams particles, spread ±16 on X and Z and rising at 80 units
            // per second.
            v1 = new Particle(new Vector3(vPos.X - 16, vPos.Y + 0, vPos.Z - 16),
               5, 0.65f, new Vector4(0.9f, 0.6f, 0.1f, 1), new Vector4(0.9f, 0.6f, 0.1f, 0), new Vector3(0,1,0) * 80);

            v2 = new Particle(new Vector3(vPos.X + 16, vPos.Y + 0, vPos.Z + 16),
                10.5f, 1f, new Vector4(0.9f, 0.6f, 0.1f, 1), new Vector4(0.9f, 0.6f, 0.1f, 0), new Vector3(0, 1, 0) * 80);

            m_ParticleEmitter2 = new ParticleEmitter(null, ParticleType.Beams, 9999999f, 0.01f, v1, v2);
            e = new SpecialFXEvent("AddEmitter", m_ParticleEmitter2);
            CaveInGame.GameData.Event(e);
        }

        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();

            SpecialFXEvent e = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(e);
            e = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter2);
            CaveInGame.GameData.Event(e);
            m_ParticleEmitter = null;
            m_ParticleEmitter2 = null;
        }

        public override void Update(System.TimeSpan time, System.TimeSpan elapsedTime)
        {
            float elapsedSeconds = (float)elapsedTime.TotalSeconds;
            // The phase advances 2 rad/s, so the bob has a period of π s (about 3.14 s). The
            // subtraction loop keeps it in range even after a long frame.
            m_fParam += elapsedSeconds * 2.0f;
            while (m_fParam > MathHelper.TwoPi) m_fParam -= MathHelper.TwoPi;
            // Height goes between 20 and 52 (36 ± 16), starting at 52 when the phase is 0.
            float up = (float)System.Math.Cos(m_fParam) * 16.0f;

            Vector3 vPos = this.Transform.Position;
            vPos.Y = 36f + up;

            // Yaws π radians per second, one half turn each second.
            this.Transform.PreRotate(0, (float)(System.Math.PI * elapsedSeconds), 0);
            this.Transform.Position = vPos;

            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            renderer.AddRenderTask(RenderTypes.Helmet, this.Desc, this.transform.Matrix);

            base.Render(renderer);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Any miner contact grants the life and removes the pickup. The base handler still
            // runs afterwards.
            if (collider.Entity is Miner)
            {
                BasicEvent e = new BasicEvent("Extra Life Hit", Transform.Position, "");
                CaveInGame.GameData.Event(e);
                CaveInGame.GameData.GainLife();
                CaveInGame.GameData.RemoveEntity(this);
            }
            base.HandleCollision(collider, pt1, pt2);
        }

    };
}
