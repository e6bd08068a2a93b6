/*
 * Defines a pickup that raises a miner's MinerSpeed by one for as long as it stays in the world
 * after being touched. On the ground it shows green fuzz 36 units above itself and sparks when it
 * appears. When touched, it sets its Life to 30, becomes Static, remembers the miner, adds one to
 * the miner's speed, and swaps to a white smoke emitter. Each update then moves the item and its
 * smoke onto the miner. On removal it posts "SpeedUpDone" and subtracts the one again, so each
 * touch adds and removes the boost exactly once.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for SpeedUp
    /// </summary>
    public class SpeedUp : Item
    {

        /// <summary>
        /// Set on touch and cleared on removal. While it is non-null, the boost is applied and not
        /// yet undone.
        /// </summary>
        Miner m_Miner;

		public SpeedUp( EntityDesc entityDesc)
            : base(entityDesc)
		{
            Life = StandardItemLife;
		}

        public override void OnFlickerFromWorld()
        {
            if (!Touched)
            {
                BasicEvent e = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(e);

                base.OnFlickerFromWorld();
            }
        }

        public override void OnTouched(Miner m)
        {
            AddParticleEmitters(null, null);

            // The touched item gets a fresh Life of 30. Its later removal from the world is what
            // ends the boost.
            Life = 30;

            base.OnTouched(m);
            ItemFloatType = ItemFloatType.Static;
            m_Miner = m;
            // For example, speed 2 becomes 3 and returns to 2 on removal. Two touched SpeedUps
            // stack to 4, and each takes back only its own one.
            m_Miner.MinerSpeed = m_Miner.MinerSpeed + 1.0f;

             Vector3 pos = m_Miner.Transform.Position;
                
                // Min and max share the miner's position and a white colour fading to clear, so
                // the smoke varies only in the scalar fields.
                Particle pmin = new Particle(new Vector3(pos.X, pos.Y, pos.Z),
                                                    20,
                                                    1,
                                                    new Vector4(1.0f, 1.0f, 1.0f, 1.0f),
                                                    new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
                                                    Vector3.Zero);

                Particle pmax = new Particle(new Vector3(pos.X, pos.Y, pos.Z),
                                                    30,
                                                    2,
                                                    new Vector4(1.0f, 1.0f, 1.0f, 1.0f),
                                                    new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
                                                    Vector3.Zero);


                ParticleEmitter pe = new ParticleEmitter(null,
                                                ParticleType.Smoke,
                                                9999999.0f,
                                                .25f,
                                                pmin,
                                                pmax);

                // The smoke goes in the first emitter argument, right after both were given nulls
                // above.
                AddParticleEmitters(pe, null);

                
            BasicEvent e1 = new BasicEvent("SpeedUpTouched", Transform.Position, "");
            CaveInGame.GameData.Event(e1);

        }

        public override void OnAddToWorld()
        {
            Vector3 pos = Transform.Position;

            // Min and max sit 2 units apart around a point 36 units above the item and range from
            // mid green to bright green with a touch of blue.
            Particle pmin = new Particle(
                new Vector3(pos.X - 1.0f, pos.Y+36.0f, pos.Z - 1.0f),
                20,
                .1f,
                new Vector4(0, 0.5f, 0, 1.0f),
                Vector4.Zero,
                Vector3.Zero);

            Particle pmax = new Particle(
                new Vector3(pos.X + 1.0f, pos.Y+36.0f, pos.Z + 1.0f),
                40,
                .25f,
                new Vector4(0, 1.0f, 0.2f, 1.0f),
                Vector4.Zero,
                Vector3.Zero);




            ParticleEmitter pe = new ParticleEmitter(null,
                                            ParticleType.Fuzz,
                                            9999999.0f,
                                            .025f,
                                            pmin,
                                            pmax);
            
            AddParticleEmitters(pe, null);

            BasicEvent e = new BasicEvent("ItemSpark", Transform.Position, "");
            CaveInGame.GameData.Event(e);

            base.OnAddToWorld();
        }
        public override void OnRemoveFromWorld()
        {
            // An untouched item sparks as it disappears, the same as on flicker.
            if (!Touched)
            {
                BasicEvent e = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(e);
            }

            // The null check means only a touched item undoes a boost. Clearing m_Miner afterwards
            // keeps a second removal from subtracting again.
            if (m_Miner != null)
            {
                 BasicEvent e2 = new BasicEvent("SpeedUpDone", Transform.Position, "");
                 CaveInGame.GameData.Event(e2);
                 m_Miner.MinerSpeed = m_Miner.MinerSpeed - 1.0f;
                m_Miner = null;
            }
            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // A touched item rides along with its miner, so events posted at Transform.Position,
            // such as SpeedUpDone, occur where the miner is.
            if (m_Miner != null)
                Transform.Position = m_Miner.Transform.Position;






            base.Update(time, elapsedTime);



            // This runs after base.Update so the emitter position set here is the last one made in
            // the frame.
            if (m_Miner != null && ParticleEmitter != null)
            {
                Vector3 pos = m_Miner.Transform.Position;
                pos.Y += 16;
                // Setting min and max to the same point makes all smoke start 16 units above the
                // miner, following it each update.
                ParticleEmitter.MinParticle.Position = pos;
                ParticleEmitter.MaxParticle.Position = pos;
            }

        }
        public override void Render(EntityRenderer renderer)
        {
            // The shoe model is drawn only while the item is on the ground and not hidden by
            // SkipDraw.
            if (!SkipDraw && !Touched)
            {
                //check didn't get touched
                renderer.AddRenderTask(RenderTypes.ShoePlus, Desc, transform.Matrix);
            }

            base.Render(renderer);
        }
        


    }
}
