/*
 * Drives a miner through a single kick. The constructor points the entity along the requested
 * direction after passing it through Utils.LargestComponentXZ. Start plays the kick animation and
 * spawns a kicker trigger on the neighbouring tile. Update returns control to
 * Behavior_MinerUserInput once that animation finishes. During the kick, collisions still update
 * the miner's danger and bad-air state, and a PlayEnded event switches straight to
 * Behavior_MinerWaitForEnd; Start subscribes to that event and End unsubscribes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
  public class Behavior_MinerKick : Behavior
  {
    //--------------------------------------------------------------------------------
    public Behavior_MinerKick(Entity e, Vector3 moveDir)
      : base(e)
    {
      moveDir = Utils.LargestComponentXZ(moveDir);
      // The adjusted vector is written to the move, face and destination-facing directions alike,
      // so Start later reads the same direction back through DestFaceDir.
      e.MoveDir = moveDir;
      e.FaceDir = moveDir;
      e.DestFaceDir = moveDir;
    }
    ~Behavior_MinerKick()
    {
    }

    //--------------------------------------------------------------------------------
    public override void Start(Behavior lastBehavior)
    {

      Miner miner = this.Entity as Miner;


      // The cast assumes the entity is a Miner. Update leaves this behavior only when this
      // animation reports finished, so the 2.5 speed sets how long the kick lasts.
      miner.SetAnimation("Kick", false);
      miner.AnimationPlayer.AnimationSpeed = 2.5d;

      // create a trigger in front of us.
      EntityDesc trigger = new EntityDesc();

      trigger.type = EntityType.Trigger_Kicker;
      // The trigger starts on the tile holding the miner and is then shifted by the facing
      // direction's X and Z, cast to int. A facing of (1,0,0) moves it one tile in x and leaves z
      // unchanged.
      CaveInGame.GameData.CaveData.GetTilePosition(
        ref trigger.x, ref trigger.z,
        this.Entity.Transform.Position);
      trigger.y = 0d;
      trigger.fParam1 = 36f;
      trigger.fParam2 = 1f;
      trigger.fParam3 = miner.DestFaceDir.X;
      trigger.fParam4 = miner.DestFaceDir.Z;

      // push this out 1 unit
      trigger.x += (int)trigger.fParam3;
      trigger.z += (int)trigger.fParam4;

      Entity ent = CaveInGame.GameData.CreateEntity(trigger);

      ent.OwnerID = this.Entity.OwnerID;

      // register end of play event
      CaveInGame.GameData.RegisterEvent("PlayEnded", new EventHandler(OnPlayEnded));

      base.Start(lastBehavior);
    }
    //--------------------------------------------------------------------------------
    public override void End(Behavior nextBehavior)
    {
      // A fresh delegate for the same method on this instance is equal to the one passed to
      // RegisterEvent in Start.
      CaveInGame.GameData.UnregisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
      base.End(nextBehavior);
    }
    //--------------------------------------------------------------------------------
    public override void Update(TimeSpan time, TimeSpan elapsedTime)
    {
      Miner miner = this.Entity as Miner;

      // The transform is still updated to the facing on the frame where control is handed back to
      // player input.
      if (miner.AnimationPlayer.IsAnimFinished())
      {
        this.Entity.SetBehavior(new Behavior_MinerUserInput(this.Entity));
      }

      this.Entity.UpdateTransformToFacing();
    }

    //--------------------------------------------------------------------------------
    public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
    {

      Miner miner = this.Entity as Miner;


      if (collider.Entity is Trigger)
      {
        if (collider.Entity.Desc.type == EntityType.Trigger_Danger)
        {
          // Contact always refreshes InDanger to 0.5. The MinerInDanger event is raised only on a
          // contact where InDanger has already dropped to zero or below.
          if (miner.InDanger <= 0f)
          {
            CaveInGame.GameData.Event(new BasicEvent(
              "MinerInDanger", this.Entity.Transform.Position, ""));
          }
          miner.InDanger = 0.5f;
        }
      }       
      else if (collider.Entity is GasCloud)
      {
        // Gas contact only sets this flag here.
        miner.BadAir = true;
      }
      
    }

    //--------------------------------------------------------------------------------
    public void OnPlayEnded(Event e)
    {
      this.Entity.SetBehavior(new Behavior_MinerWaitForEnd(this.Entity));
    }
  }
}
