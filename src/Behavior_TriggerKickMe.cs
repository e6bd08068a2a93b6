/*
 * Marks a spot where a rock can be kicked. When a rock touches it, it shows a KickMe billboard 100
 * units above itself and locks on; a rolling rock is stopped there as idle. While locked on, each
 * Update removes the entity unless a non-kicked rock touched it since the previous Update. End
 * takes the billboard down.
 */
using System;
using Microsoft.Xna.Framework;
using SkinnedModel;

namespace CaveIn
{
	public class Behavior_TriggerKickMe : Behavior_TriggerBased
	{
		public Behavior_TriggerKickMe(Entity e)
			: base(e)
		{
		    Pause = false;
		}
		~Behavior_TriggerKickMe()
		{
		}
		public override void Start(Behavior lastBehavior)
		{
			base.Start(lastBehavior);
		}
		public override void End(Behavior nextBehavior)
		{
			if (m_bLockedOn)
			{
				CaveInGame.GameData.Event(new BasicEventInt("RemoveBillboard", Entity.Transform.Position + new Vector3(0.0f, 100.0f, 0.0f), (int)Billboards.BillboardType.KickMe));
				m_bLockedOn = false;
			}
			base.End(nextBehavior);
		}
		private bool m_bContact;
		private bool m_bLockedOn;
		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			if (m_bLockedOn)
			{
				if (!m_bContact)
				{
					CaveInGame.GameData.RemoveEntity(Entity);
				}
				// Clearing the flag after the check means contact must be seen again between every
				// two Updates. A rock in Behavior_RockKicked locks on without setting contact, so
				// on its own it ends the trigger at the next Update.
				m_bContact = false;
			}
			base.Update(time, elapsedTime);
		}
		public override void OnTrigger()
		{
		}
		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
			if (collider.Entity is Rock)
			{
                if (collider.Entity.Behavior is Behavior_RockRoll)
                {
                    collider.Entity.SetBehavior(new Behavior_RockIdle(collider.Entity));
                }
                if (!(collider.Entity.Behavior is Behavior_RockKicked))
                {
                    m_bContact = true;
                }
				if (!m_bLockedOn)
				{
					CaveInGame.GameData.Event(new BasicEventInt("AddBillboard", Entity.Transform.Position + new Vector3(0.0f, 100.0f, 0.0f), (int)Billboards.BillboardType.KickMe));
					m_bLockedOn = true;
				}
			}
		}
	}
}
