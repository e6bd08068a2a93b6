/*
 * Steam is a passable entity whose constructor installs a behavior chosen from a local state,
 * which is set to 0, giving Behavior_SteamInActive. Every override only forwards to the base
 * class.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Steam : PassableEntity
    {
        public Steam(EntityDesc entityDesc)
            : base(entityDesc)
        {
            // State 0 selects the inactive behavior and state 1 the active one; any other value
            // would set no behavior.
            int iState = 0;

            switch (iState)
            {
                case 0:
                    SetBehavior (new Behavior_SteamInActive(this));
                    break;
                case 1:
                    SetBehavior (new Behavior_SteamActive(this));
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
            base.Render(renderer);

        }

        /// <summary>
        /// Collision handling is left to the base Entity; Behavior_RockFalling ignores Steam
        /// colliders.
        /// </summary>
        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            base.HandleCollision(collider, pt1, pt2);
        }
    }
}
