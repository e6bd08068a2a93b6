/*
 * Sends a line of speech from the string table the first time this trigger fires, picking the
 * speaker event from iParam4 and the text from iParam3.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
   public class Behavior_TriggerText : Behavior_TriggerBased
   {
      public Behavior_TriggerText(Entity e)
         : base(e)
      {
      }
      ~Behavior_TriggerText()
      {
      }

      public override void OnTrigger()
      {
         if (TriggerCount != 1) return;

         BasicEvent ev;

         // An iParam4 of 0 or 1 picks Miner1 or Miner2, -1 picks Player2, and any other value
         // falls through to Player1.
         if (this.Entity.Desc.iParam4 == 0)
            ev = new BasicEvent("Miner1Talk", CaveInGame.GameData.StringTable[this.Entity.Desc.iParam3]);
         else if (this.Entity.Desc.iParam4 == 1)
            ev = new BasicEvent("Miner2Talk", CaveInGame.GameData.StringTable[this.Entity.Desc.iParam3]);
         else  if (this.Entity.Desc.iParam4 == -1)
            ev = new BasicEvent("Player2Talk", CaveInGame.GameData.StringTable[this.Entity.Desc.iParam3]);
         else
            ev = new BasicEvent("Player1Talk", CaveInGame.GameData.StringTable[this.Entity.Desc.iParam3]);
         
         CaveInGame.GameData.Event(ev);
      }

      public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
      {
         // While paused the base handler is skipped, so the collision is not passed on.
         if (Pause) return;
			base.HandleCollision(collider, pt1, pt2);
		}
   }
}
