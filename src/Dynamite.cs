/*
 * A dynamite entity with a static standard collider. Its behavior is chosen from the third integer
 * parameter of its description: 0 placement, 1 pickup, 2 countdown. Any other value leaves no
 * behavior set by this constructor. Render queues a DynamitePlace task while Transparent is set
 * and a Dynamite task otherwise, so a behavior switches the look by changing Transparent. The
 * other overrides only pass through to the base entity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
    public class Dynamite : Entity
    {
        public Boolean Transparent
        {
            get { return bTransparent; }
            set { bTransparent = value; }
        }

        /// <summary>
        /// Starts false and is changed only through Transparent, for example when the pickup
        /// behavior starts and sets it to false.
        /// </summary>
        private Boolean bTransparent = false;

        public Dynamite(EntityDesc entityDesc)
            : base(entityDesc)
        {
            collider = CaveIn.Collider.CreateStandardCollider(this);
            collider.Static = true;

            switch (desc.iParam3)
            {
                case 0:
                    SetBehavior(new Behavior_DynamitePlacement(this));
                    break;

                case 1:
                    SetBehavior(new Behavior_DynamitePickup(this));
                    break;

                case 2:
                    SetBehavior(new Behavior_DynamiteCountdown(this));
                    break;
            }
        }

        public override void OnAddToWorld()
        {
            base.OnAddToWorld();
        }

        public override void OnRemoveFromWorld()
        {
            base.OnRemoveFromWorld();
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }

        public override void Render(EntityRenderer renderer)
        {
            if (Transparent == true)
            {
                renderer.AddRenderTask(RenderTypes.DynamitePlace, Desc, transform.Matrix);
            }
            else
            {
                renderer.AddRenderTask(RenderTypes.Dynamite, Desc, transform.Matrix);
            }

            base.Render(renderer);
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            base.HandleCollision(collider, pt1, pt2);
        }
    }
}
