/*
 * Builds a trigger entity whose behavior is chosen from its descriptor type. The constructor maps
 * each listed Trigger_* type to the matching behavior class. A type that is not listed leaves the
 * entity with no behavior set by this constructor. After that, any collider the entity has is
 * flagged as a trigger. UserTrigger lets other code fire the trigger by passing an entity to the
 * current behavior's UserTrigger.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
     /// <summary>
    /// Summary description for Trigger
    /// </summary>
    public class Trigger : PassableEntity
    {
        public Trigger(EntityDesc entityDesc)
            : base(entityDesc)
        {

            desc = entityDesc;

            // SetBehavior runs inside the constructor, so each behavior's constructor sees an
            // entity whose descriptor is already assigned. For example, the explosion reads
            // fParam3 and fParam4 from it.
            switch (entityDesc.type)
            {
                case EntityType.Trigger_CameraShake:
                    SetBehavior(new Behavior_TriggerCameraShake(this));
                    break;

                case EntityType.Trigger_Collapse:
                    SetBehavior(new Behavior_TriggerCollapse(this));
                    break;

                case EntityType.Trigger_ExitLevel:
                    SetBehavior(new Behavior_TriggerExitLevel(this));
                    break;

                case EntityType.Trigger_Text:
                    SetBehavior(new Behavior_TriggerText(this));
                    break;


                case EntityType.Trigger_CaveIn:
                    SetBehavior(new Behavior_TriggerCaveIn(this));
                    break;

                case EntityType.Trigger_Survival:
                    SetBehavior(new Behavior_TriggerSurvival(this));
                    break;

                case EntityType.Trigger_Battle:
                    SetBehavior(new Behavior_TriggerBattle(this));
                    break;


                case EntityType.Trigger_SpawnRock:
                    SetBehavior(new Behavior_TriggerSpawnRock(this));
                    break;


                case EntityType.Trigger_BlackOut:
                    SetBehavior(new Behavior_TriggerBlackOut(this));
                    break;
                case EntityType.Trigger_Kicker:
                    SetBehavior(new Behavior_TriggerKicker(this));
                    break;
                case EntityType.Trigger_Pusher:
                    SetBehavior(new Behavior_TriggerPusher(this));
                    break;
                case EntityType.Trigger_Kill:
                    SetBehavior(new Behavior_TriggerKill(this));
                    break;
                case EntityType.Trigger_Explosion:
                    // An explosion trigger grows its collider and destroys what it touches, as set
                    // up by its descriptor parameters.
                    SetBehavior(new Behavior_TriggerExplode(this));
                    break;
                case EntityType.Trigger_Danger:
                    SetBehavior(new Behavior_TriggerDanger(this));
                    break;
                case EntityType.Trigger_KickMe:
                    SetBehavior(new Behavior_TriggerKickMe(this));
                    break;
                case EntityType.Trigger_PushMe:
                    SetBehavior(new Behavior_TriggerPushMe(this));
                    break;
                case EntityType.Trigger_UseMe:
                    SetBehavior(new Behavior_TriggerUseMe(this));
                    break;
                case EntityType.Trigger_Crumbler:
                    SetBehavior(new Behavior_TriggerCrumbler(this));
                    break;
                    
                
            }

            // This check comes after the switch so that a collider created while the behavior is
            // set up is also flagged. With no collider, nothing is flagged.
            if (Collider != null)
                Collider.Trigger = true;

        }


        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {

            // Update adds nothing of its own. All per-frame work comes from the base entity and
            // its behavior.
            base.Update(time, elapsedTime);
        }


        
        /// <summary>
        /// This is wicked! prepares the trigger to start off the exact same way a player knew triggered it
        /// </summary>
        public void UserTrigger(Entity e)
        {
            // A trigger with no behavior ignores the call.
            if (this.Behavior != null)
            {
                // The hard cast requires the current behavior to derive from
                // Behavior_TriggerBased. Any other behavior throws InvalidCastException.
                Behavior_TriggerBased b = (Behavior_TriggerBased)Behavior;
                b.UserTrigger(e);
            }
        }

    }
}
