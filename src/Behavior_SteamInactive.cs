using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
	public class Behavior_SteamInActive : Behavior
	{
		ParticleEmitter m_ParticleEmitter;
		float m_fTimer;

		public Behavior_SteamInActive(Entity e)
			: base(e)
		{
			// Snaps to the grid at height 32 while inactive.
			e.SnapToGridPosition(32);
			m_fTimer = e.Desc.fParam0;
			// An fParam0 of 0 is replaced by -1.
			if (m_fTimer == 0.0f)
			{
				m_fTimer = -1.0f;
			}
		}
		public Behavior_SteamInActive(Entity e, float fTimer)
			: base(e)
		{
			e.SnapToGridPosition(32);
			m_fTimer = fTimer;
		}
		~Behavior_SteamInActive()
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
			// Start resets the entity height to 0 before the steam effect is placed.
			Entity.SnapToGridPosition(0.0f);
			ReleaseParticle();

			Vector3 v = Entity.Transform.Position;
			Particle MinParticle = new Particle(new Vector3(v.X - 1.0f, v.Y - 10.0f, v.Z - 1.0f), 40.0f, 0.6f, new Vector4(1.0f, 1.0f, 1.0f, 0.5f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f), Vector3.Up * 200.0f);
			Particle MaxParticle = new Particle(new Vector3(v.X + 1.0f, v.Y - 10.0f, v.Z + 1.0f), 60.0f, 0.8f, new Vector4(1.0f, 1.0f, 1.0f, 0.5f), new Vector4(1.0f, 1.0f, 1.0f, 0.0f), Vector3.Up * 350.0f);
			m_ParticleEmitter = new ParticleEmitter(null, ParticleType.Smoke, float.MaxValue, 0.05f, MinParticle, MaxParticle);

			SpecialFXEvent evt = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
			CaveInGame.GameData.Event(evt);
		}
		public override void End(Behavior nextBehavior)
		{
			ReleaseParticle();
			base.End(nextBehavior);
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			m_fTimer -= (float)elapsedTime.TotalSeconds;
			if (m_fTimer >= 0.0f && m_fTimer <= 0.0f)
			{
				Entity.SetBehavior(new Behavior_SteamActive(Entity, m_fTimer));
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

			// The killing volume is an AABBox with half-extents of 16.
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
			// from fParam0.
			if (m_fTimer <= 0.0f)
			{
				Entity.SetBehavior(new Behavior_SteamInActive(Entity));
			}
		}
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
			if (collider.Entity is Miner)
			{
				// A miner already dying or falling is left alone, so the death behaviour is not
				// restarted every frame.
				if (!(collider.Entity.Behavior is Behavior_MinerDeath) &&
					!(collider.Entity.Behavior is Behavior_MinerFalling))
				{
					collider.Entity.SetBehavior(new Behavior_MinerDeath(collider.Entity));
				}
			}
			else if (collider.Entity is Rock)
			{
				// A rock on the vent blocks it, and the remaining active time is passed on.
				Entity.SetBehavior(new Behavior_SteamActiveBlocked(Entity, m_fTimer));
			}
		}
	}
}
