/*
 * Placed dynamite waits, snapped to the grid and drawn transparent, until a miner touches it while
 * the dynamite counter is above zero. That contact spends one stick, hands the entity to
 * Behavior_DynamiteCountdown and raises a "Dynamite Placement" event at its position. The
 * constructor and Start each snap the entity, so the snap done in Start is the one in force once
 * the behavior is active.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class Behavior_DynamitePlacement : Behavior
    {
        /*-----------------------------------------------------------------------------
         * Constants.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Defines.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Enums.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Member Variables.
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Gets/Sets
         *---------------------------------------------------------------------------*/
        /*-----------------------------------------------------------------------------
         * Ctor/Dtor.
         *---------------------------------------------------------------------------*/
        public Behavior_DynamitePlacement(Entity e)
			: base(e)
		{
            // This snap uses 32, but Start snaps again with 18 when the behavior becomes active,
            // so this value only holds until then.
            Entity.SnapToGridPosition(32);
        }
		
        ~Behavior_DynamitePlacement() { }

        /*-----------------------------------------------------------------------------
         * Override Methods.
         *---------------------------------------------------------------------------*/
        override public void Start(Behavior lastBehavior)
        {
            // make sure we're actually where it says we are
            Entity.SnapToGridPosition(18);

            // make it transparent
            Dynamite dyn = Entity as Dynamite;
            // The entity is cast with as, so it must be a Dynamite. Transparency marks it as
            // placed but not yet counting down.
            dyn.Transparent = true;
        }

        /// <summary>
        /// Nothing happens per frame; this state only advances through HandleCollision.
        /// </summary>
        override public void Update(TimeSpan time, TimeSpan elapsedTime)
		{

        }

        override public void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            // Only a miner arms it, and only while NumDynamite is above zero. With NumDynamite at
            // 0, contact leaves the dynamite transparent and waiting. With NumDynamite at 1, the
            // first contact drops it to 0 and arms it.
            if (collider.Entity is Miner && CaveInGame.GameData.NumDynamite > 0)
            {

                // we actually place the dynamite
                CaveInGame.GameData.NumDynamite = CaveInGame.GameData.NumDynamite - 1;


                // Replacing the behavior stops this handler from running for the entity, so a
                // second contact does not spend another stick.
                Entity.SetBehavior(new Behavior_DynamiteCountdown(Entity));
                BasicEvent placementEvent = new BasicEvent("Dynamite Placement", Entity.Transform.Position, "");
                CaveInGame.GameData.Event(placementEvent);

            }

        }

     

        /*-----------------------------------------------------------------------------
         * Callbacks.
         *---------------------------------------------------------------------------*/
    }
}
