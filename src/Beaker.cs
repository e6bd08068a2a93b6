using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Beaker : Item
    {
        // since the camera is fixed in the game this color will not be based on anything else than time (can't use position)
        float m_fRemixTime;

        float m_fEffectTime = .5f;

        public Beaker(EntityDesc entityDesc)
            : base(entityDesc)
        {
            Life = StandardItemLife;
        }

        public override void OnFlickerFromWorld()
        {
            if (!Touched )
            {
                BasicEvent event1 = new BasicEvent("ItemSpark", this.Transform.Position, "");
                CaveInGame.GameData.Event(event1);
                base.OnFlickerFromWorld();
            }
        }

        public override void OnTouched(Miner m)
        {
            AddParticleEmitters(null, null);
            Life = LifeInfinite;
            base.OnTouched(m);
            BasicEvent event1 = new BasicEvent("BeakerTouched", this.Transform.Position, "");
            CaveInGame.GameData.Event(event1);
        }

        public override void OnAddToWorld()
        {

            Particle minParticle = new Particle(Transform.Position + new Vector3(-0.25f, 36, -0.25f), 1.0f, 1.0f, new Vector4(-1, -1, -1, 1), new Vector4(-1, -1, -1, 0), Vector3.Up * 48.0f);
            Particle maxParticle = new Particle(Transform.Position + new Vector3(0.25f, 36, 0.25f), 15.0f, 2.0f, new Vector4(-1, -1, -1, 1), new Vector4(-1, -1, -1, 0), Vector3.Up * 48.0f);
            ParticleEmitter emitter = new ParticleEmitter(null, ParticleType.BlueGlow, 9999999.0f, 0.025f, minParticle, maxParticle);
            AddParticleEmitters(emitter, null);

            BasicEvent event1 = new BasicEvent("ItemSpark", this.Transform.Position, "");
            CaveInGame.GameData.Event(event1);
            
            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            if (!Touched)
            {
                BasicEvent event1 = new BasicEvent("ItemSpark", this.Transform.Position, "");
                CaveInGame.GameData.Event(event1);
            }

            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float elapsedSec = (float)elapsedTime.TotalSeconds;

            if (Touched)
            {
                // update remix time
                m_fRemixTime -= elapsedSec;

#if !XBOX // Xbox has fewer processors meaning the color cycle go stupid easily
                // it's time to let all the rocks know to mix it up
                if (m_fRemixTime < 0)
                {
                    // have all the rocks change color (instead of picking different color)
                    m_fRemixTime = .05f;
                    CaveInGame.GameData.Event(new Event("RocksChangeColors"));
                }
#endif

                // update effect time
                m_fEffectTime -= elapsedSec;

                // if we're finally done, remove it
                if (m_fEffectTime < 0)
                {
                    CaveInGame.GameData.RemoveEntity(this);
                }
            }

            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            if (!SkipDraw && !Touched)
                renderer.AddRenderTask(RenderTypes.Beaker, Desc, transform.Matrix);

            base.Render(renderer);
        }
    }
}
