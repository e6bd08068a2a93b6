/*
 * Drives a one-second explosion trigger. Each update the collider radius grows by sizeTile times
 * the growth rate per second. About every 0.1 s it posts an "Explosion" event carrying the current
 * radius, and once its life runs out the entity removes itself. Whatever the growing collider
 * touches is sorted in HandleCollision: a miner that is not already dying or falling is switched
 * to the death behavior, and a rock is removed for 50 points. A collapse is removed for 100 points
 * only when fParam4 is nonzero.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
     /// <summary>
    /// Summary description for the Behavior_TriggerExplode.cs.
    /// </summary>
    public class Behavior_TriggerExplode : Behavior_TriggerBased
    {

        bool bKillCollapse = false;
        float fLife = 1;
        float fEmit = 0.1f;
        float fGrowthRate = 4.0f;


        public Behavior_TriggerExplode( Entity e )
            : base(e)
		{

            Pause = false;

            // A zero fParam3 keeps the default growth of four tiles per second.
            if (e.Desc.fParam3 != 0)
                fGrowthRate = e.Desc.fParam3;

            // Any nonzero fParam4 lets the blast destroy collapses; zero makes it skip them.
            bKillCollapse = ( e.Desc.fParam4 == 0 ? false : true);
            
		}
        ~Behavior_TriggerExplode()
        {
    
        }
     
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float fElapsedTime = (float)elapsedTime.TotalSeconds;

            //First off, we need to calculate our new radius.
            float fRad = Entity.Collider.Radius + ((CaveData.sizeTile * fGrowthRate) * fElapsedTime);
            // For example, at the default rate and a 0.25 s frame the radius grows by exactly one
            // sizeTile.
            Entity.Collider.Radius = fRad;

            //description = right now AND just for a pulse!!
            fEmit -= fElapsedTime;
            if (fEmit < 0)
            {
                // Adding 0.1 instead of resetting keeps the average near ten pulses a second when
                // a frame overshoots. For instance, -0.03 becomes 0.07.
                fEmit += 0.1f;

                //create an explosion pulse!
                BasicEventFloat e = new BasicEventFloat("Explosion",
                                                    Entity.Transform.Position,
                                                    fRad);
                 CaveInGame.GameData.Event(e);
            }

            //lifecount
            fLife -= fElapsedTime;
            // Life starts at one second, so the entity asks to be removed after about one second
            // of updates.
            if(fLife < 0)
            {

                CaveInGame.GameData.RemoveEntity(Entity);
                fLife = -1;
            }

            base.Update(time, elapsedTime);
            
        }

        public override void OnTrigger()
        {
            
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {
            if (collider.Entity is Miner && (!(collider.Entity.Behavior is Behavior_MinerDeath)) && (!(collider.Entity.Behavior is Behavior_MinerFalling)))
            {
                //die
                collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));

            }
            else if (collider.Entity is Collapse || collider.Entity is Rock)
            {
                //check if we're supposed to kill collapses
                if (collider.Entity is Collapse)
                {
                    // When collapses are spared, the method returns early, so no points, removal,
                    // particles or base handling happen for them.
                    if (!bKillCollapse)
                        return;
                    //grid says were clear!
                    if (CaveInGame.GameData.CaveData.AmIOccupying(collider.Entity.Desc.x, collider.Entity.Desc.z, collider.Entity))
                    {
                        // The cell is cleared only if this collapse is the entity recorded there,
                        // so another occupant's claim on the cell is left alone.
                        CaveInGame.GameData.CaveData.SetOccupied(collider.Entity, false);
                    }

                    CaveInGame.GameData.GainPoints(100);
                }
                else
                    CaveInGame.GameData.GainPoints(50);

                collider.Entity.SetBehavior(null);
                CaveInGame.GameData.RemoveEntity(collider.Entity);

                //some particles!
                BasicEventColor e = new BasicEventColor("RockCrumble",
                                                        collider.Entity.Transform.Position,
                                                        Microsoft.Xna.Framework.Color.White);
                // The crumble particles use the position the removed entity still holds.
                CaveInGame.GameData.Event(e);
            }

            base.HandleCollision(collider, pt1, pt2);
        }
    }
}
