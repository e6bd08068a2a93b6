/*
 * Acts as a level exit. When a player-controlled miner touches it, it sets the next level,
 * switches the miner to an exit behavior that keeps its current move direction, and broadcasts
 * PlayerExit. The base trigger's collision handling runs for every collider.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Behavior_TriggerExitLevel : Behavior_TriggerBased
    {
        public Behavior_TriggerExitLevel(Entity e)
            : base(e)
        {
        }

        ~Behavior_TriggerExitLevel()
        {
        }

        public override void OnTrigger()
        {
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner && collider.Entity.Behavior is Behavior_MinerUserInput)
            {
                // iParam3 -1 advances one level, for example from 4 to 5. Any other value is used
                // directly as the next level number.
                if (Entity.Desc.iParam3 == -1)
                    CaveInGame.GameData.NextLevel = CaveInGame.GameData.Level + 1;
                else
                    CaveInGame.GameData.NextLevel = Entity.Desc.iParam3;

                collider.Entity.SetBehavior(new Behavior_MinerExit(collider.Entity, collider.Entity.MoveDir));

                // Broadcast event "PlayerExit"
                CaveInGame.GameData.Event(new Event("PlayerExit"));
            }

            base.HandleCollision(collider, pt1, pt2);
        }
    }
}
