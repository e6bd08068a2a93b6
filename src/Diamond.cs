/*
 * A pickup diamond that lasts 10 seconds. It bounces and spins in place, trails a blue glow
 * emitter, blinks during its last 2 seconds, and is removed with a DiamondDie event when its time
 * runs out. A colliding miner collects it for 1000 points. The emitter is added in OnAddToWorld
 * and removed in OnRemoveFromWorld, both through SpecialFXEvent events.
 */
using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
	public class Diamond : Entity
	{
		ParticleEmitter m_ParticleEmitter;
		public Diamond(EntityDesc entityDesc)
			: base(entityDesc)
		{
			collider = Collider.CreateStandardCollider(this);
			// Static is set before the collider is added anywhere, so this only sets the flag.
			collider.Static = true;
		}
		public override void OnAddToWorld()
		{
			base.OnAddToWorld();

			Vector3 v = Transform.Position;
			Particle MinParticle = new Particle(new Vector3(v.X - 1.0f, v.Y + 36.0f, v.Z - 1.0f), 40.0f, 0.1f, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), Vector4.Zero, Vector3.Zero);
			Particle MaxParticle = new Particle(new Vector3(v.X + 1.0f, v.Y + 36.0f, v.Z + 1.0f), 60.0f, 0.25f, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), Vector4.Zero, Vector3.Zero);
			m_ParticleEmitter = new ParticleEmitter(null, ParticleType.BlueGlow, 9999999.0f, 0.025f, MinParticle, MaxParticle);

			SpecialFXEvent evt = new SpecialFXEvent("AddEmitter", m_ParticleEmitter);
			CaveInGame.GameData.Event(evt);

			BasicEvent e = new BasicEvent("DiamondSpark", Transform.Position, "");
			CaveInGame.GameData.Event(e);
		}
		public override void OnRemoveFromWorld()
		{
			base.OnRemoveFromWorld();

			SpecialFXEvent evt = new SpecialFXEvent("RemoveEmitter", m_ParticleEmitter);
			CaveInGame.GameData.Event(evt);

			m_ParticleEmitter = null;
		}

		private float m_fLife = 10.0f;
		private float m_fSkipDraw;
		private float m_fNextSkip;
        private float m_fVel;

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			float fSeconds = (float)elapsedTime.TotalSeconds;
			m_fLife -= fSeconds;
			if (m_fLife <= 0.0f)
			{
				BasicEvent e = new BasicEvent("DiamondDie", Transform.Position, "");
				CaveInGame.GameData.Event(e);
				CaveInGame.GameData.RemoveEntity(this);
				return;
			}
			if (m_fLife < 2.0f)
			{
				// Each blink hides the diamond for life·0.1 seconds, then waits life·0.25 seconds,
				// counted only while it is drawn, and raises DiamondSpark. m_fNextSkip starts at
				// 0, so the first blink begins as soon as life drops under 2: hidden for about 0.2
				// s, next one after about 0.5 s. Later blinks get shorter and closer together.
				if (m_fSkipDraw > 0.0f)
				{
					m_fSkipDraw -= fSeconds;
				}
				else
				{
					m_fNextSkip -= fSeconds;
					if (m_fNextSkip <= 0.0f)
					{
						m_fSkipDraw = m_fLife * 0.1f;
						m_fNextSkip = m_fLife * 0.25f;

						BasicEvent e = new BasicEvent("DiamondSpark", Transform.Position, "");
						CaveInGame.GameData.Event(e);
					}
				}
			}

            Vector3 vPos = Transform.Position;
            // m_fVel is a per-Update step added to Y without scaling by time, while it drops by 8
            // per second. Hitting the floor of 16 resets it to 4.
            m_fVel -= fSeconds * 8.0f;
            vPos.Y += m_fVel;
            if (vPos.Y < 16.0f)
            {
                vPos.Y = 16.0f;
                m_fVel = 4.0f;
            }
			if (m_ParticleEmitter != null)
			{
				// Both particle bounds follow the diamond's own position, not the point 36 units
				// higher used when the emitter was created.
				m_ParticleEmitter.MinParticle.Position = vPos;
				m_ParticleEmitter.MaxParticle.Position = vPos;
			}
			// π·dt radians about Y is half a turn per second.
			Transform.PreRotate(0.0f, (float)(Math.PI * fSeconds), 0.0f);
            Transform.Position = vPos;

			base.Update(time, elapsedTime);
		}
		public override void Render(EntityRenderer renderer)
		{
			// A blink also skips the base rendering.
			if (m_fSkipDraw > 0.0f)
			{
				return;
			}
			renderer.AddRenderTask(RenderTypes.Diamond, Desc, transform.Matrix);
			base.Render(renderer);
		}
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
			if (collider.Entity is Miner)
			{
				BasicEvent e = new BasicEvent("DiamondPickup", Transform.Position, "");
				CaveInGame.GameData.Event(e);

				CaveInGame.GameData.GainPoints(1000);
				// base.HandleCollision still runs after the removal request.
				CaveInGame.GameData.RemoveEntity(this);
			}
			base.HandleCollision(collider, pt1, pt2);
		}
	}
}
