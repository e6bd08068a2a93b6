/*
 * Runs a steam vent as two behaviours that hand over to each other. The inactive one waits fParam2
 * seconds under a gentle smoke emitter. During its last second it spawns a danger trigger entity
 * on the vent's tile, then it switches to the active one. The active one erupts for fParam1
 * seconds, or for a time it is handed, with a box collider, a fast smoke emitter and a SteamErupt
 * event, then switches back. In both, a colliding miner that is not already dying or falling is
 * killed, and a colliding rock hands the vent to Behavior_SteamActiveBlocked with the time still
 * left.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using SkinnedModel;

namespace CaveIn
{
  public class Behavior_SteamInActive : Behavior
  {
    /// <summary>
    /// Seconds left before the eruption, loaded from fParam2 in Start.
    /// </summary>
    private float m_fTimer = 0;
    private ParticleEmitter m_ParticleEmitter = null;
    /// <summary>
    /// Danger trigger entity created near the end of the wait. It is null when none exists, and
    /// that null check also stops it being created twice.
    /// </summary>
    private Entity m_DangerEntity = null;

    //--------------------------------------------------------------------------------
    public Behavior_SteamInActive(Entity e)
      : base(e)
    {      
      this.Entity.SnapToGridPosition(32f);
    }

    ~Behavior_SteamInActive()
    {
      // End clears m_DangerEntity, so this does work only if the behaviour is collected without
      // End having run.
      RemoveDangerTrigger();
    }

    //--------------------------------------------------------------------------------
    protected void ReleaseParticle()
    {
      // release particles
      if (m_ParticleEmitter != null)
      {
        // Nulling the field after the remove event makes a second call harmless. Start relies on
        // this to drop any earlier emitter before it builds a new one.
        SpecialFXEvent e = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
        CaveInGame.GameData.Event(e);
        m_ParticleEmitter = null;
      }
    }


    //--------------------------------------------------------------------------------
    public override void Start(Behavior lastBehavior)
    {
      this.Entity.SnapToGridPosition(0f);
      m_fTimer = this.Entity.Desc.fParam2;
      ReleaseParticle();

      Vector3 pos = this.Entity.Transform.Position;

      // Both particles sit 30 units below the vent and 2 units apart diagonally in X and Z.
      Particle particleStart = new Particle(
        new Vector3(pos.X - 1f, pos.Y - 30f, pos.Z - 1f),
        10.0f,
        1.5f,
        new Vector4(1.0f, 1.0f, 1.0f, 0.5f),
        new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
        Vector3.Up * 10.0f);

      Particle particleEnd = new Particle(
        new Vector3(pos.X + 1f, pos.Y - 30f, pos.Z + 1f),
        50.0f,
        2.5f,
        new Vector4(1.0f, 1.0f, 1.0f, 0.5f),
        new Vector4(1.0f, 1.0f, 1.0f, 0.0f),
        Vector3.Up * 80.0f);

      m_ParticleEmitter = new ParticleEmitter(null,
        ParticleType.Smoke,
        9999999.0f,
        0.5f,
        particleStart,
        particleEnd
        );

      // Emitters are added and removed only through SpecialFXEvent events, never directly.
      SpecialFXEvent e = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
      CaveInGame.GameData.Event(e);
    }

    public override void End(Behavior nextBehavior)
    {
      RemoveDangerTrigger();
      ReleaseParticle();
      this.Entity.Collider = null;

      base.End(nextBehavior);
    }

    internal void CreateDangerTrigger()
    {
      EntityDesc trigger = new EntityDesc();

      trigger.type = EntityType.Trigger_Danger;
      // The tile indices come from the vent's current world position, so the trigger lands on the
      // vent's own cell.
      CaveInGame.GameData.CaveData.GetTilePosition(
        ref trigger.x, ref trigger.z,
        this.Entity.Transform.Position);
      trigger.y = 0d;
      trigger.fParam1 = 36f;
      trigger.fParam2 = 1f;
      trigger.fParam3 = 0f;
      trigger.fParam4 = 0f;

      m_DangerEntity = CaveInGame.GameData.CreateEntity(trigger);
    }

    internal void RemoveDangerTrigger()
    {
      if (m_DangerEntity != null)
      {
        CaveInGame.GameData.RemoveEntity(m_DangerEntity);
        m_DangerEntity = null;
      }
    }

    //--------------------------------------------------------------------------------
    public override void Update(TimeSpan time, TimeSpan elapsedTime)
    {
      m_fTimer -= (float)elapsedTime.TotalSeconds;

      // The null check makes the trigger appear once, on the first Update with one second or less
      // left. Example: with fParam2 = 3, the trigger appears after about 2 s and the vent erupts
      // after 3 s. With fParam2 ≤ 1, the trigger appears on the first Update.
      if (m_fTimer <= 1f && m_DangerEntity == null)
      {
        CreateDangerTrigger();
      }


      // Both checks can pass in the same Update, so a long frame can create the trigger and switch
      // to eruption at once.
      if (m_fTimer <= 0f)
      {
        this.Entity.SetBehavior(new Behavior_SteamActive(this.Entity));
      }

    }
    //--------------------------------------------------------------------------------
    public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
    {
      if (collider.Entity is Miner)
      {
        // Checking the miner's behaviour stops a repeated collision from restarting its death or
        // cutting short a fall.
        if (!(collider.Entity.Behavior is Behavior_MinerDeath) &&
            !(collider.Entity.Behavior is Behavior_MinerFalling))
        {
          // instant death if we collide with them.
          collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
        }
      }
      else if (collider.Entity is Rock)
      {
        // The blocked behaviour receives whatever is left of the wait.
        this.Entity.SetBehavior(new Behavior_SteamActiveBlocked(this.Entity, m_fTimer));
      }

    }
  }
	public class Behavior_SteamActive : Behavior
	{
		ParticleEmitter m_ParticleEmitter;
		float m_fTimer;

		public Behavior_SteamActive(Entity e)
			: base(e)
		{
			Entity.SnapToGridPosition(32);
			m_fTimer = Entity.Desc.fParam1;
		}
		/// <summary>
		/// Lets a caller resume an eruption with a given time instead of the full fParam1.
		/// </summary>
		public Behavior_SteamActive(Entity e, float fTimer)
			: base(e)
		{
			Entity.SnapToGridPosition(32);
			m_fTimer = fTimer;
		}
		~Behavior_SteamActive()
		{
		}
		protected void ReleaseParticle()
		{
			if (m_ParticleEmitter != null)
			{
				SpecialFXEvent evt = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
				CaveInGame.GameData.Event(evt);

				m_ParticleEmitter = null;
			}
		}
		public override void Start(Behavior lastBehavior)
		{
			Entity.SnapToGridPosition(0.0f);

			// CreateSphereCollider builds a box with half-extents 16 on each axis; see Collider.
			Entity.Collider = Collider.CreateSphereCollider(Entity, 16);

			ReleaseParticle();
			Vector3 v = Entity.Transform.Position;
			Particle MinParticle = new Particle(new Vector3(v.X - 1.0f, v.Y - 10.0f, v.Z - 1.0f), 40.0f, 0.6f, new Vector4(1.0f, 1.0f, 1.0f, 0.5f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f), Vector3.Up * 200.0f);
			Particle MaxParticle = new Particle(new Vector3(v.X + 1.0f, v.Y - 10.0f, v.Z + 1.0f), 60.0f, 0.8f, new Vector4(1.0f, 1.0f, 1.0f, 0.5f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f), Vector3.Up * 350.0f);
			m_ParticleEmitter = new ParticleEmitter(null, ParticleType.Smoke, 9999999.0f, 0.05f, MinParticle, MaxParticle);

			SpecialFXEvent evt = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
			CaveInGame.GameData.Event(evt);

			BasicEvent e = new BasicEvent("SteamErupt", Entity.Transform.Position, "");
			CaveInGame.GameData.Event(e);
		}
		public override void End(Behavior nextBehavior)
		{
			ReleaseParticle();
			Entity.Collider = null;
			base.End(nextBehavior);
		}
		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			m_fTimer -= (float)elapsedTime.TotalSeconds;
			// When time runs out, the vent goes inactive again. That behaviour re-reads its delay
			// from fParam2.
			if (m_fTimer <= 0.0f)
			{
				Entity.SetBehavior(new Behavior_SteamInActive(Entity));
			}
		}
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
			if (collider.Entity is Miner)
			{
				if (!(collider.Entity.Behavior is Behavior_MinerDeath) &&
					!(collider.Entity.Behavior is Behavior_MinerFalling))
				{
					collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
				}
			}
			else if (collider.Entity is Rock)
			{
				// Here the time passed on is what remains of the eruption, not of the wait.
				Entity.SetBehavior(new Behavior_SteamActiveBlocked(Entity, m_fTimer));
			}
		}
	}
}
