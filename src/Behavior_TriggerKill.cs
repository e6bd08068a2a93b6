/*
 * Acts as a short-lived kill zone with a static collider, and removes itself from the world 0.1
 * seconds after it is built. A miner that touches it in that window is switched to
 * Behavior_MinerDeath, and the zone is removed at once. Triggering it does nothing.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_TriggerKill : Behavior_TriggerBased
    {
        /// <summary>
        /// -1 means the countdown is off; the constructor starts it at 0.1 seconds.
        /// </summary>
        private float fLife = -1.0f;

        public Behavior_TriggerKill(Entity e)
            : base(e)
        {
            Pause = false;

            fLife = 0.1f;
            if (Entity.Collider != null)
            {
                Entity.Collider.Static = true;
            }
        }

        ~Behavior_TriggerKill()
        {
        }

        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (fLife != -1.0f)
            {
                fLife -= (float)elapsedTime.TotalSeconds;
                if (fLife < 0.0f)
                {
                    CaveInGame.GameData.RemoveEntity(Entity);
                    // Setting this back to -1 stops the countdown, so removal is requested only
                    // once.
                    fLife = -1.0f;
                }
            }

            base.Update(time, elapsedTime);
        }

        public override void OnTrigger()
        {
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner)
            {
                // Miners that are already dying or falling are left alone so that their current
                // behavior is not replaced.
                if (!(collider.Entity.Behavior is Behavior_MinerDeath)
                    && !(collider.Entity.Behavior is Behavior_MinerFalling))
                {
                    collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
                    Entity.SetBehavior(null);
                    CaveInGame.GameData.RemoveEntity(Entity);
                }
            }

            base.HandleCollision(collider, pt1, pt2);
        }
    }
}
