/*
 * Marks a rock thrower as being operated by a miner. Start raises a RockThrowerInUse event and
 * asks the game data to pick the next rock colour when none is set, and End raises
 * RockThrowerNotInUse. Update and HandleCollision do nothing, so the behavior only brackets the
 * period of use with the two events.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    public class Behavior_RockThrowerInUse : Behavior
    {
        private Miner m_Miner;

        //------------------------------
        public Behavior_RockThrowerInUse(Entity e, Miner miner)
            : base(e)
        {
            this.m_Miner = miner;
        }
        //------------------------------
        ~Behavior_RockThrowerInUse()
        {
        }
        //-----------------------------
        public override void Start(Behavior lastBehavior)
        {
            CaveInGame.GameData.Event(new Event("RockThrowerInUse"));
            // -1 means no colour has been chosen yet; a colour that is already chosen is kept.
            if (CaveInGame.GameData.NextRockColor == -1)
            {
                CaveInGame.GameData.FindRockColor();
            }

        }
        //-----------------------------
        public override void End(Behavior nextBehavior)
        {
            CaveInGame.GameData.Event(new Event("RockThrowerNotInUse"));
        }
        //------------------------------
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
        }

        public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
        {

        }
    }
}
