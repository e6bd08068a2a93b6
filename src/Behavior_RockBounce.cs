/*
 * Animates a rock dropping onto its tile and bouncing to rest. Start claims the tile in the cave
 * occupancy data, or switches to Behavior_RockCrumble when another entity already holds it. Update
 * applies gravity to a per-frame vertical step, damps each bounce and emits rock dust on every
 * ground contact. End releases the tile only if this entity is still the occupant. The rock
 * switches to Behavior_RockIdle when its bounce becomes weak or when it hits anything other than a
 * trigger.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
  // ---------------------------------------------------------
  // Bounce
  public class Behavior_RockBounce : Behavior
  {
    /// <summary>
    /// Vertical step added to Y on each Update. Start sets it to 4, and gravity lowers it by 64 per
    /// second of elapsed time.
    /// </summary>
    private float m_fVel = 0;
    //--------------------------------------------------------------------------------
    public Behavior_RockBounce(Entity e)
      : base(e)
    {
    }
    ~Behavior_RockBounce()
    {
    }

    //--------------------------------------------------------------------------------
    public override void Start(Behavior lastBehavior)
    {
      // If the rock already holds its own tile, occupancy is left alone. Otherwise a free tile is
      // claimed, and a tile held by another entity makes the rock crumble.
      if (!CaveInGame.GameData.CaveData.AmIOccupying(
            this.Entity.Desc.x, this.Entity.Desc.z, this.Entity))
      {
        if (!CaveInGame.GameData.CaveData.IsOccupied(
              this.Entity.Desc.x, this.Entity.Desc.z))
        {
          // occupy the tile if possible
          CaveInGame.GameData.CaveData.SetOccupied(this.Entity, true);
        }
        else
        {
          this.Entity.SetBehavior(new Behavior_RockCrumble(this.Entity));
        }
      }

      m_fVel = 4f;
    }

    //--------------------------------------------------------------------------------
    public override void End(Behavior nextBehavior)
    {
      // unoccupy the tile
      if (CaveInGame.GameData.CaveData.AmIOccupying(
            this.Entity.Desc.x, this.Entity.Desc.z, this.Entity))
      {
        CaveInGame.GameData.CaveData.SetOccupied(this.Entity, false);
      }
    }
    //--------------------------------------------------------------------------------
    public override void Update(TimeSpan time, TimeSpan elapsedTime)
    {
      float dt = (float)elapsedTime.TotalSeconds;


      Vector3 pos = this.Entity.Transform.Position;

      // Gravity is scaled by dt, but the step itself is added to Y unscaled. At a dt of 0.05, the
      // first frame lowers the step from 4 to 0.8.
      m_fVel = m_fVel - dt*64f;

      pos.Y += m_fVel;
      // FullSize is the resting height. Each bounce reverses the velocity and keeps 40% of it, for
      // example -3 becomes 1.2.
      if (pos.Y < FullSize)
      {
        pos.Y = FullSize;
        m_fVel *= -0.4f;
        CaveInGame.GameData.Event(new BasicEvent("RockDust", pos, ""));

        // An impact slower than 2.5 per frame leaves under 1 after damping, and the rock settles;
        // for example, -2 becomes 0.8 and switches to idle.
        if (m_fVel < 1f)
        {
          this.Entity.SetBehavior(new Behavior_RockIdle(this.Entity));
        }
      }
      this.Entity.Transform.Position = pos;

    }
    //--------------------------------------------------------------------------------
    public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
    {
      // Trigger contacts are ignored, so only solid contacts cut the bounce short.
      if (!(collider.Entity is Trigger))
      {
        this.Entity.SetBehavior(new Behavior_RockIdle(this.Entity));
      }
    }
  }
}
