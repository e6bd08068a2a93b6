/*
 * Points the owning camera at an attached entity while orbiting it, for the player-win view. Each
 * Update advances a shared orbit phase, builds a look-at point at a fixed height over the entity
 * and a camera position on a circle around it, and writes both to the camera. After BlendFrom, the
 * pose eases from the given start pose to the orbit pose over two seconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
	public class Behavior_CameraPlayerWin : Behavior
	{
		Entity m_EntityAttached = null;
		/// <summary>
		/// Fraction of one full orbit, kept in 0..1; it advances by 0.05 per second, so one lap
		/// takes 20 seconds.
		/// </summary>
		float m_fOrbitPhase = 0;
        float m_fBlend = 0;
        float m_Dist = 70;
        float m_Height = 350;
        Vector3 m_vBlendPos = Vector3.Zero;
        Vector3 m_vBlendLookAt = Vector3.Zero;

		public Behavior_CameraPlayerWin( Entity e, Entity attached) : base( e )
		{
            m_EntityAttached = attached;
        }

		~Behavior_CameraPlayerWin()
		{
		}

        /// <summary>
        /// Starts a blend from the given pose; Update lowers m_fBlend from 1 to 0 at 0.5 per
        /// second.
        /// </summary>
        public void BlendFrom(Vector3 lookAt, Vector3 pos)
        {
            m_fBlend = 1.0f;
            m_vBlendPos = pos;
            m_vBlendLookAt = lookAt;
        }

		public override void Start( Behavior lastBehavior )
		{
		}

		public override void End( Behavior nextBehavior )
		{
		}

		public override void Update( TimeSpan time, TimeSpan elapsedTime )
		{
			float elapsedSeconds = (float)elapsedTime.TotalSeconds;

            m_fOrbitPhase += elapsedSeconds * .05f;
            if (m_fOrbitPhase > 1.0f)
            {
                m_fOrbitPhase--;
            }

            // The phase still advances with no attached entity, so the orbit resumes from a moved
            // angle once one is set.
            if (m_EntityAttached == null)
            {
                return;
            }

            // The owning entity is used as a CameraMan.
            CameraMan c = Entity as CameraMan;

            Vector3 mp = m_EntityAttached.Transform.Position;

            m_Height = 100;

            // The look-at point is the entity's X and Z at a fixed height of 32.
            mp.Y = 32;

            Vector3 lookAt = mp;
            Vector3 diff = new Vector3(0, 0, m_Dist);
            // Yaw turns (0,0,70) about Y; at phase 0.25 the yaw is pi/2 and the offset becomes
            // (70,0,0).
            diff = Vector3.Transform(diff, Matrix.CreateFromYawPitchRoll(MathHelper.TwoPi * m_fOrbitPhase, 0, 0));

            mp += diff;
            mp.Y = m_Height;
            Vector3 camPos = mp;

            if (m_fBlend > 0)
            {
                // The blend is decreased before it is used, so the first blended frame already
                // sits slightly off the start pose. It stops at 0, the orbit pose.
                m_fBlend = Math.Max(0.0f, m_fBlend - elapsedSeconds * 0.5f);
                // With m_fBlend at 1 the result is the stored start pose, and at 0 it is the orbit
                // pose.
                c.LookAt = Vector3.Lerp(lookAt, m_vBlendLookAt, m_fBlend);
                c.Transform.Position = Vector3.Lerp(camPos, m_vBlendPos, m_fBlend);
            }
            else
            {
                c.LookAt = lookAt;
                c.Transform.Position = camPos;
            }
        }
	}
}
