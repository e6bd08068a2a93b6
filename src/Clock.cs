/*
 * A pickup item that, once a miner touches it, dims the red and green of the main light's ambient
 * colour for the rest of its life. Before it is touched, it sparks when added, on flicker and when
 * removed. OnTouched swaps its emitters for a beam emitter, sets a 17-second life, halves its
 * scale and registers an observer on Light.Lights[0]. After that, each update of that light calls
 * UpdateLightColor, and OnRemoveFromWorld unregisters the observer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Clock : Item
    {
        public Clock(EntityDesc entityDesc)
            : base(entityDesc)
        {
            Life = StandardItemLife;
            m_Observer = new ClockLightObserver(this);
        }

        public override void OnFlickerFromWorld()
        {
            if (Touched == false)
            {
                BasicEvent msg = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(msg);
            }

            base.OnFlickerFromWorld();
        }

        public override void OnTouched(Miner m)
        {
            // Cancel emitters
            AddParticleEmitters(null, null);

            base.OnTouched(m);

            BasicEvent msg = new BasicEvent("ClockTouched", Transform.Position, "");
            CaveInGame.GameData.Event(msg);

            // Because UpdateLightColor caps Life at 1, the reduction stays at half strength until
            // the last second of these 17, then shrinks toward zero.
            Life = 17.0f;
            ItemFloatType = ItemFloatType.Static;

            Vector3 pos = Transform.Position;

            Particle p1 = new Particle(new Vector3(pos.X - 8, pos.Y + 0.0f, pos.Z - 8),
                5.0f, 0.65f,
                new Vector4(1.0f, 1.0f, 1.0f, 0.5f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
                new Vector3(0, 1, 0) * 80);

            Particle p2 = new Particle(new Vector3(pos.X + 8, pos.Y + 0.0f, pos.Z + 8),
                10.5f, 1.0f,
                new Vector4(1.0f, 1.0f, 1.0f, 0.5f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
                new Vector3(0, 1, 0) * 80);

            ParticleEmitter pe1 = new ParticleEmitter(null, ParticleType.Beams, 9999999, 0.05f, p1, p2);
            AddParticleEmitters(null, pe1);

            Transform.Scale = new Vector3(0.5f, 0.5f, 0.5f);

            // Observe the main light to update its color
            if (Light.Lights.Count > 0)
                Light.Lights[0].AddObserver(m_Observer);
        }

        public override void OnAddToWorld()
        {
            // Event "Item-spark"
            BasicEvent msg = new BasicEvent("ItemSpark", Transform.Position, "");
            CaveInGame.GameData.Event(msg);

            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            if (Touched == false)
            {
                // Event "Item-spark"
                BasicEvent msg = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(msg);
            }
            else
            {
                // Remove from the observer list
                if (Light.Lights.Count > 0)
                    Light.Lights[0].RemoveObserver(m_Observer);
            }

            base.OnRemoveFromWorld();
        }

        public override void Update(System.TimeSpan time, System.TimeSpan elapsedTime)
        {
            float elapsed = (float)(elapsedTime.TotalSeconds);

            base.Update(time, elapsedTime);

            if (Touched)
            {
                // Rotate: half a turn per second about Y, as Item turns items that are not static
                Transform.Rotate(Quaternion.CreateFromAxisAngle(Vector3.Up, MathHelper.Pi * elapsed));
            }
        }

        public void UpdateLightColor()
        {
            // Each call multiplies the current ambient red and green by 1 − 0.5 × l. With Life 0.5
            // the factor is 0.75, so red 0.8 becomes 0.6. Blue and alpha are left as they are.
            float l = (Life > 1.0f) ? (1.0f) : (Life);
            Vector3 v1 = Light.Lights[0].AmbientColor.ToVector3();
            v1.X = v1.X - 0.5f * v1.X * l;
            // Green is reduced the same way by its own value, e.g. green 0.8 with l 1 gives 0.4.
            v1.Y = v1.Y - 0.5f * v1.Y * l;
            Light.Lights[0].AmbientColor = new Color(v1);
        }

        public override void Render(EntityRenderer renderer)
        {
            if (SkipDraw == false)
                renderer.AddRenderTask(RenderTypes.Clock, Desc, transform.Matrix);
            base.Render(renderer);
        }

        // Member variables
        ClockLightObserver m_Observer;

        /// <summary>
        /// The observer holds its clock so that light updates can reach UpdateLightColor.
        /// </summary>
        class ClockLightObserver : Light.LightObserver
        {
            public ClockLightObserver(Clock c)
            {
                m_Clock = c;
            }

            public override void OnUpdate(Light l)
            {
                base.OnUpdate(l);

                m_Clock.UpdateLightColor();
            }

            Clock m_Clock;
        }
    }
}
