/*
 * Handles a collectible item's sparkle and drawing. It raises an ItemSpark event at its position
 * when it is added to the world, and again on flicker or removal, but only while it has not been
 * touched. Touching it calls AddParticleEmitters with two nulls. While untouched it queues a Clock
 * render task with its description and transform, unless SkipDraw is set. Every override ends by
 * calling the Item base method.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
    public class Crystalize : Item
    {
        public Crystalize(EntityDesc entityDesc) : base(entityDesc)
        {
            Life = StandardItemLife;
        }

        override public void OnFlickerFromWorld()
        {
            if (Touched == false)
            {
                BasicEvent evt = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(evt);
            }

            base.OnFlickerFromWorld();
        }

        override public void OnTouched(Miner m)
        {
            AddParticleEmitters(null, null);

            base.OnTouched(m);
        }

        override public void OnAddToWorld()
        {
            BasicEvent evt = new BasicEvent("ItemSpark", Transform.Position, "");
            CaveInGame.GameData.Event(evt);

            base.OnAddToWorld();
        }

        override public void OnRemoveFromWorld()
        {

            if (Touched == false)
            {
                BasicEvent evt = new BasicEvent("ItemSpark", Transform.Position, "");
                CaveInGame.GameData.Event(evt);
            }

            base.OnRemoveFromWorld();
        }

        override public void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }

        override public void Render(EntityRenderer renderer)
        {

            if (SkipDraw == false)
            {
                if (Touched == false)
                {
                    // Once the item is touched its model is no longer queued, though base.Render
                    // still runs.
                    renderer.AddRenderTask(RenderTypes.Clock, this.Desc, transform.Matrix);
                }
            }
            base.Render(renderer);
        }


    }
}
