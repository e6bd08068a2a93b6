/*
 * Danger trigger that starts unpaused, makes its collider static if it has one, and removes its
 * entity after fParam3 seconds. With fParam3 at or below 0 it never removes itself. It ignores
 * both firing and collisions.
 */
using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
	public class Behavior_TriggerDanger : Behavior_TriggerBased
	{
		public Behavior_TriggerDanger(Entity e)
			: base(e)
		{
			Pause = false;
			m_fLife = e.Desc.fParam3;
			if (Entity.Collider != null)
			{
				Entity.Collider.Static = true;
            }
		}
		~Behavior_TriggerDanger()
		{
		}
		private float m_fLife;
		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			float fSeconds = (float)elapsedTime.TotalSeconds;
			if (m_fLife > 0.0f)
			{
				m_fLife -= fSeconds;
				if (m_fLife <= 0.0f)
				{
					CaveInGame.GameData.RemoveEntity(Entity);
				}
			}
			base.Update(time, elapsedTime);
		}
		public override void OnTrigger()
		{
		}
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
		}
	}
}
