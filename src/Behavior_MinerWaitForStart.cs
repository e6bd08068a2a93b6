/*
 * Holds a miner idle in place until play begins, then hands it to user control. The constructor
 * snaps the miner to ground level at its cell and registers for PlayStarted. Start turns it toward
 * the cave's middle cell and marks its cell no-drop; End clears that mark and removes the handler.
 * Once PlayStarted has fired, Update waits one more second before switching behaviour.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Graphics;


namespace CaveIn
{
   public class Behavior_MinerWaitForStart : Behavior
   {
      float fTime = 1.0f;
      bool bStarted = false;

      public Behavior_MinerWaitForStart(Entity e)
         : base(e)
      {
         // snap to world correct height
         Vector3 newPos = e.Transform.Position;
         CaveInGame.GameData.CaveData.GetWorldPosition(e.Desc.x, e.Desc.z, ref newPos);
         newPos.Y = 0.0f;

         e.Transform.Position = newPos;

         CaveInGame.GameData.RegisterEvent("PlayStarted", OnPlayStarted);

         // The entity must be a Miner, because the as-cast yields null otherwise and the next call
         // would throw.
         Miner sourceMiner = e as Miner;
         sourceMiner.SetAnimation("Idle", true);
      }

      ~Behavior_MinerWaitForStart() 
      {
         CaveInGame.GameData.UnregisterEvent("PlayStarted", OnPlayStarted);
      }

      public override void Start(Behavior lastBehavior)
      {
         int caveX = CaveInGame.GameData.CaveData.CaveSizeX / 2;
         int caveZ = CaveInGame.GameData.CaveData.CaveSizeZ / 2;

         Vector3 pos = new Vector3();
         CaveInGame.GameData.CaveData.GetWorldPosition(caveX, caveZ, ref pos);
         pos.Y = this.Entity.Transform.Position.Y;

         // Y was copied from the miner, so the direction is horizontal. A miner standing on the
         // centre cell gives a zero difference, and it faces -Z instead of normalizing a zero
         // vector.
         Vector3 diff = pos - this.Entity.Transform.Position;
         if (diff != Vector3.Zero)
             diff.Normalize();
         else
            diff = -Vector3.UnitZ;

         this.Entity.FaceDir = diff;
         this.Entity.UpdateTransformToFacing();

         // set these guys to not drop, just in case
         CaveInGame.GameData.CaveData.SetNoDrop(this.Entity.Desc.x, this.Entity.Desc.z, true);

         base.Start(lastBehavior);
      }

      public override void End(Behavior nextBehavior)
      {
         CaveInGame.GameData.CaveData.SetNoDrop(this.Entity.Desc.x, this.Entity.Desc.z, false);
         // The registry holds this behaviour until the handler goes, so the finalizer never runs
         // while it is registered; End removes it, and the finalizer has nothing left to do.
         CaveInGame.GameData.UnregisterEvent("PlayStarted", OnPlayStarted);
         GC.SuppressFinalize(this);
         base.End(nextBehavior);
      }

      public override void Update(TimeSpan time, TimeSpan elapsedTime)
      {
         // Before PlayStarted nothing counts down. Afterwards fTime runs down from 1 second, and
         // the return skips base.Update on the frame the behaviour is replaced.
         if (bStarted)
         {
            fTime -= (float)elapsedTime.TotalSeconds;

            if (fTime <= 0.0f)
            {
               this.Entity.SetBehavior(new Behavior_MinerUserInput(this.Entity));
               return;
            }
         }

         base.Update(time, elapsedTime);
      }

      private void OnPlayStarted(Event e)
      {
         bStarted = true;
      }
   }
}
