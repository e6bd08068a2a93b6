/*
 * A static save-point entity that records progress when a Miner touches it. When added to the
 * world it builds two particle emitters, a pair of rising beams and a surface wave, and hands them
 * to the effects system through "AddEmitter" events. On removal it sends matching "RemoveEmitter"
 * events and drops its references. On a Miner collision it raises "Save Hit", stores the current
 * level as the save level, saves the game and removes itself.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class SavePoint : Entity
    {
        /// <summary>
        /// Both emitter fields are kept so the same instances can be passed back in the
        /// "RemoveEmitter" events.
        /// </summary>
        ParticleEmitter m_ParticleEmitter;
        ParticleEmitter m_ParticleEmitter2;

        public SavePoint(EntityDesc entityDesc)
            : base(entityDesc)
        {
            // Make a collider.
            collider = CaveIn.Collider.CreateStandardCollider(this);
            collider.Static = true;
        }

        public override void OnAddToWorld()
        {
            base.OnAddToWorld();

            Vector3 pos = Transform.Position;
            // The beam pair sits 16 units either side of the entity on both X and Z, each moving
            // upward at 80 units.
            Particle p1 = new Particle(new Vector3(pos.X - 16.0f, pos.Y + 0.0f, pos.Z - 16.0f), 5.0f,  0.65f, new Vector4(0, 0, 1, 1), new Vector4(1, 1, 1, 0), new Vector3(0, 1, 0) * 80);
            Particle p2 = new Particle(new Vector3(pos.X + 16.0f, pos.Y + 0.0f, pos.Z + 16.0f), 10.5f, 1.0f,  new Vector4(0.2f, 0.2f, 1, 1), new Vector4(1, 1, 1, 0), new Vector3(0, 1, 0) * 80);

            m_ParticleEmitter = new ParticleEmitter(null, ParticleType.Beams, 9999999.0f, 0.01f, p1, p2);
            SpecialFXEvent eve = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(eve);

            pos = Transform.Position;
            // The wave particles sit just above the entity's position with zero velocity, so the
            // wave stays in place.
            Particle p3 = new Particle(new Vector3(pos.X, pos.Y + 0.1f, pos.Z), 32.0f, 0.1f, new Vector4(0, 0, 1, 1), new Vector4(1, 1, 1, 0), new Vector3(0, 0, 0));
            Particle p4 = new Particle(new Vector3(pos.X, pos.Y + 0.1f, pos.Z), 24 * 3.0f, 0.25f, new Vector4(0.2f, 0.2f, 1, 1), new Vector4(1, 1, 1, 0), new Vector3(0, 0, 0));

            m_ParticleEmitter2 = new ParticleEmitter(null, ParticleType.SWave, 9999999.0f, 0.05f, p3, p4);
            SpecialFXEvent eve2 = new SpecialFXEvent("AddEmitter", m_ParticleEmitter2);
            CaveInGame.GameData.Event(eve2);
        }

        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();

            SpecialFXEvent eve = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
            CaveInGame.GameData.Event(eve);
            m_ParticleEmitter = null;

            SpecialFXEvent eve2 = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter2);
            CaveInGame.GameData.Event(eve2);
            m_ParticleEmitter2 = null;
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            base.Render(renderer);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner)
            {
                // Add a mini-exposion
                BasicEvent eve = new BasicEvent("Save Hit", Transform.Position, "");
                CaveInGame.GameData.Event(eve);

                // Save.
                CaveInGame.GameData.SaveLevel = CaveInGame.GameData.Level;
                CaveInGame.GameData.Save();

                // We're done, remove the entity.
                CaveInGame.GameData.RemoveEntity(this);
            }
            // The base handler runs for every collider, including the Miner that triggered the
            // save.
            base.HandleCollision(collider, pt1, pt2);
        }
    }
}
