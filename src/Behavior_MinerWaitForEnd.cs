/*
 * Keeps a miner idle while it waits. The constructor starts the Idle animation, Start marks the
 * miner's tile as no-drop and End clears that mark, so each Start must be matched by an End for
 * the flag to return to normal. Update adds nothing to the base behavior.
 */
using System;

namespace CaveIn
{
    public class Behavior_MinerWaitForEnd : Behavior
    {
        //------------------------------
        public Behavior_MinerWaitForEnd(Entity e)
            : base(e)
        {
            Miner m = e as Miner;
            m.SetAnimation("Idle", true);
        }
        //------------------------------
        ~Behavior_MinerWaitForEnd()
        {

        }
        //------------------------------
        public override void Start(Behavior lastBehavior)
        {
            // End clears the flag on the same Desc.x/Desc.z tile, so the miner's tile coordinates
            // must not change between Start and End, or the original tile stays no-drop.
            CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, true);

            base.Start(lastBehavior);
        }
        //------------------------------
        public override void End(Behavior nextBehavior)
        {
            CaveInGame.GameData.CaveData.SetNoDrop(Entity.Desc.x, Entity.Desc.z, false);
            base.End(nextBehavior);
        }
        //------------------------------
        public override void Update(TimeSpan time, TimeSpan elapsedTime)
        {
            base.Update(time, elapsedTime);
        }
    }
}
