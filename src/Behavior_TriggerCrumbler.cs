/*
 * Turns idle rocks into crumbling rocks when they touch this trigger. Rocks whose iParam4 is 7 or
 * more qualify, and every rock qualifies when the trigger's own iParam3 is 1.
 */
using Microsoft.Xna.Framework;

namespace CaveIn
{
	public class Behavior_TriggerCrumbler : Behavior_TriggerBased
	{
      private bool bAll;

		public Behavior_TriggerCrumbler(Entity e) : base(e)
		{
			bAll = (e.Desc.iParam3 == 1);
		}
		~Behavior_TriggerCrumbler()
		{
		}

		public  override void OnTrigger()
		{
		}

		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
         if(!Pause)
         {
            if (collider.Entity as Rock != null)
            {
               if (collider.Entity.Desc.iParam4 >= 7 || bAll )
               {
                  if (collider.Entity.Behavior as Behavior_RockIdle != null)
                  {
                     collider.Entity.SetBehavior(new Behavior_RockCrumble(collider.Entity));
                  }
               }
            }
         }          
         // The base handler runs even while paused and for entities that are not rocks.
         base.HandleCollision(collider, pt1, pt2);
		}
	}
}
