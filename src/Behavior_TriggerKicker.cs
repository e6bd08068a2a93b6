using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
	/// <summary>
	/// A short-lived trigger that kicks a plain rock one tile along the (fParam3, 0, fParam4)
	/// direction. It removes itself after 0.1 seconds if nothing hits it.
	/// </summary>
	public class Behavior_TriggerKicker : Behavior_TriggerBased
	{
        float fLife = -1;

        Vector3 vDir = new Vector3(0, 0, 1);

		public Behavior_TriggerKicker( Entity e ) : base( e )
		{
			Pause = false;

            fLife = 0.1f;

            vDir.X = e.Desc.fParam3;
            vDir.Y = 0;
            vDir.Z = e.Desc.fParam4;

            // The direction is normalised, so RoundFloat on its parts gives a one-tile step for
            // axis-aligned input. If fParam3 and fParam4 are both zero, the result is not a usable
            // direction.
            vDir.Normalize();
		}

		~Behavior_TriggerKicker()
		{
		}

		public override void Update( TimeSpan time, TimeSpan elapsedTime )
		{
            //count down the remaining life
            //and remove the entity once it runs out
            if (fLife != -1)
            {
                fLife -= (float)elapsedTime.TotalSeconds;
                if (fLife < 0)
                {
                    CaveInGame.GameData.RemoveEntity(this.Entity);
                    fLife = -1;
                }
            }


			base.Update( time, elapsedTime );
		}

        public override void OnTrigger()
        {
            //fires when player bounds and trigger bounds intersect
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            //KICK Behavior, set the collider to the apropriate
            //move behavior based on the direction from param 3 and param 4

            //ensure it is a rock hitting 
            if (collider.Entity is Rock
                && collider.Entity.Desc.fParam4 < (float)RockType.Mineral)
            {
                BasicEventColorDir e = new BasicEventColorDir("MinerKick",
                    Entity.Transform.Position,
                    EntityRenderer.ColorById[collider.Entity.Desc.iParam4],
                    vDir);
                CaveInGame.GameData.Event(e);
                // Only rocks that are idle, rolling or bouncing are kicked. A rock in any other
                // state still raises the kick event and still consumes the trigger.
                if (collider.Entity.Behavior is Behavior_RockIdle
                    || collider.Entity.Behavior is Behavior_RockRoll
                    || collider.Entity.Behavior is Behavior_RockBounce)
                {
                    //dont want to kick it if something else is sitting there...
                    if (!CaveInGame.GameData.CaveData.IsOccupied(collider.Entity.Desc.x + Utils.RoundFloat(vDir.X),
                        collider.Entity.Desc.z + Utils.RoundFloat(vDir.Z)))
                    {
                        collider.Entity.SetBehavior(new Behavior_RockKicked(collider.Entity, vDir));
                        // The kicked rock takes this trigger's owner, so the rock keeps the same
                        // owner as the kicker.
                        collider.Entity.OwnerID = this.Entity.OwnerID;
                        this.Entity.SetBehavior(null);
                        CaveInGame.GameData.RemoveEntity(this.Entity);
                    }
                }

                // A qualifying rock always consumes the trigger, whether or not the kick happened.
                this.Entity.SetBehavior(null);
                CaveInGame.GameData.RemoveEntity(this.Entity);
            }

            base.HandleCollision(collider, pt1, pt2);
        }
	}
}
