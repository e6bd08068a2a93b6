/*
 * Sends "NoMiniMap" as soon as the behavior is built. When triggered, it sends a "BlackOut" event.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_TriggerBlackOut : Behavior_TriggerBased
    {
        public Behavior_TriggerBlackOut(Entity e)
            : base(e)
        {
            CaveInGame.GameData.Event(new Event("NoMiniMap"));
        }

        ~Behavior_TriggerBlackOut()
        {
        }

        public override void OnTrigger()
        {
            // An iParam3 of 0 sends "Off"; any other value sends "On".
            if (this.Entity.Desc.iParam3 == 0)
            {
                CaveInGame.GameData.Event(new BasicEvent("BlackOut", "Off"));
            }
            else
            {
                CaveInGame.GameData.Event(new BasicEvent("BlackOut", "On"));
            }
        }
    }
}
