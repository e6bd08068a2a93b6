/*
 * Defines a ground pickup that shows a magenta ring of particles and sparks when it appears. It
 * sparks again when it flickers out or leaves the world untouched. When a miner touches it,
 * AddParticleEmitters is called with nulls in place of the ring, the base Item touch handling
 * runs, and a "RockBlastTouched" event is posted at the item's position. After it is touched the
 * item is no longer drawn.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for RockBlast
    /// </summary>
    public class RockBlast : Item
    {

		public RockBlast( EntityDesc entityDesc)
            : base(entityDesc)
		{
            // New items start with the shared StandardItemLife.
            Life = StandardItemLife;
		}

        public override void OnFlickerFromWorld()
        {
            // Both the spark and the base flicker handling run only while the item is untouched,
            // so a touched item skips the whole flicker step.
            if (!Touched)
            {
                BasicEvent e = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(e);
                
                base.OnFlickerFromWorld();
            }
        }

        public override void OnTouched(Miner m)
        {
            // Nulls are passed for both emitter arguments before the base touch handling, in place
            // of the ring emitter set in OnAddToWorld.
            AddParticleEmitters(null, null);

            base.OnTouched(m);
            

            BasicEvent e = new BasicEvent("RockBlastTouched", Transform.Position, "");
            CaveInGame.GameData.Event(e);

        }

        public override void OnAddToWorld()
        {
            Vector3 pos = Transform.Position;

            // The min and max particles span a 2 by 2 unit square around the item at height 0.1
            // and share one opaque magenta colour, so the spread comes from position and the other
            // scalar fields.
            Particle pmin = new Particle(new Vector3(pos.X - 1.0f, .1f, pos.Z - 1.0f),
                                                40,
                                                .1f,
                                                new Vector4(1.0f, 0, 1.0f, 1.0f),
                                                Vector4.Zero,
                                                Vector3.Zero);

             Particle pmax = new Particle(new Vector3( pos.X + 1.0f, .1f, pos.Z + 1.0f),
                                                100,
                                                .25f,
                                                new Vector4(1.0f, 0, 1.0f, 1.0f),
                                                Vector4.Zero,
                                                Vector3.Zero);


            ParticleEmitter pe = new ParticleEmitter(null,
                                            ParticleType.Ring,
                                            9999999.0f,
                                            .025f,
                                            pmin,
                                            pmax);

            // The ring goes in the second emitter argument. SpeedUp puts its emitters in the
            // first.
            AddParticleEmitters(null, pe);

            BasicEvent e = new BasicEvent("ItemSpark", Transform.Position, "");
            CaveInGame.GameData.Event(e);
                
            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            // The removal spark is posted only for an untouched item, so a touched one leaves
            // silently.
            if (!Touched)
            {
                BasicEvent e = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(e);

            }

            base.OnRemoveFromWorld();
            
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            



            base.Update(time, elapsedTime);

        }

        public override void Render(EntityRenderer renderer)
        {

            // The RockPush model is queued only while the item is neither hidden by SkipDraw nor
            // touched.
            if (!SkipDraw && !Touched)
            {
                //check didn't get touched
                renderer.AddRenderTask(RenderTypes.RockPush, Desc, transform.Matrix);
            }
            base.Render(renderer);
        }
        




    }
}
