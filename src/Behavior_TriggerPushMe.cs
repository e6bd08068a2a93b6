/*
 * Shows a PushMe billboard 100 units above its entity once a rock touches it, and removes the
 * entity when rocks stop touching it. HandleCollision raises the contact flag for each touching
 * rock that is not rolling, and Update checks and then clears that flag. So a collision must
 * arrive between every two updates, or the entity is removed. End takes the billboard down if it
 * is still shown.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_TriggerPushMe : Behavior_TriggerBased
    {
        bool m_bContact;
        /// <summary>
        /// Set by the first rock collision and kept until End; it gates both the removal check and
        /// the billboard events.
        /// </summary>
        bool m_bLockedOn;

        public Behavior_TriggerPushMe (Entity e)
            : base(e)
        {
            this.Pause = false;
        }

        ~Behavior_TriggerPushMe ()
        {
            // EMPTY
        }

        public override void Start (Behavior lastBehavior)
        {
            
base.Start(lastBehavior);
        }

        public override void End (Behavior nextBehavior)
        {
            if ( m_bLockedOn )
            {
                // Uses the same offset and type as the AddBillboard event, so it names the
                // billboard that HandleCollision put up.
                CaveInGame.GameData.Event(new BasicEventInt("RemoveBillboard", Entity.Transform.Position + new Vector3(0,100,0), (int)Billboards.BillboardType.PushMe));
                m_bLockedOn = false;
            }

            
base.End(nextBehavior);
        }

        public override void Update (TimeSpan time, TimeSpan elapsedTime)
        {
            if ( m_bLockedOn )
            {
                if ( m_bContact == false )
                {
                    // nothing's touching us any more, so off!
                    CaveInGame.GameData.RemoveEntity(Entity);
                }

                // Cleared on every update while locked on, so only a collision arriving before the
                // next update keeps the entity alive.
                m_bContact = false;
            }

            base.Update(time, elapsedTime);
        }

        public override void OnTrigger ()
        {
            // EMPTY
        }

        public override void HandleCollision (Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if ( collider.Entity is Rock )
            {
                // A kicked rock that reaches this trigger is switched back to the idle behaviour.
                if ( collider.Entity.Behavior is Behavior_RockKicked )
                {
                    collider.Entity.SetBehavior(new Behavior_RockIdle(collider.Entity));
                }

                // A rolling rock still locks on and shows the billboard but never counts as
                // contact, so unless another rock touches, the next update removes the entity.
                if ( (collider.Entity.Behavior is Behavior_RockRoll) == false )
                {
                    m_bContact = true;

                    
                }

                if ( m_bLockedOn == false )
                {
                    CaveInGame.GameData.Event(new BasicEventInt("AddBillboard", Entity.Transform.Position + new Vector3(0, 100, 0), (int)Billboards.BillboardType.PushMe));
                    m_bLockedOn = true;

                    
                }
            }
        }
    }
}
