/*
 * Shows a UseMe billboard 100 units above the entity for as long as this behavior is active. Start
 * adds the billboard and End removes it, both computing the position with the same offset. When a
 * rock thrower that is in use collides with it, the trigger entity is removed. The base collision
 * handling is not called here.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class Behavior_TriggerUseMe : Behavior_TriggerBased
    {
        public Behavior_TriggerUseMe(Entity e)
            : base(e)
        {
            Pause = false;
        }

        ~Behavior_TriggerUseMe()
        {
        }

        public override void Start(Behavior lastBehavior)
        {
            CaveInGame.GameData.Event(new BasicEventInt("AddBillboard",
                                                        Entity.Transform.Position + new Vector3(0, 100, 0),
                                                        (int)Billboards.BillboardType.UseMe));
            base.Start(lastBehavior);
        }

        public override void End(Behavior nextBehavior)
        {
            // The position comes from the current transform, so it matches the one added in Start
            // only if the entity has not moved since.
            CaveInGame.GameData.Event(new BasicEventInt("RemoveBillboard",
                                                        Entity.Transform.Position + new Vector3(0, 100, 0),
                                                        (int)Billboards.BillboardType.UseMe));
            base.End(nextBehavior);
        }

        public override void Update(System.TimeSpan time, System.TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }

        public override void OnTrigger()
        {
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Both conditions must hold: a rock thrower in any other behavior leaves the trigger
            // in place.
            if (collider.Entity is RockThrower && collider.Entity.Behavior is Behavior_RockThrowerInUse)
            {
                CaveInGame.GameData.RemoveEntity(Entity);
            }
        }
    }
}
