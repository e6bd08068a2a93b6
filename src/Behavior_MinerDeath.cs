using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
	/// <summary>
	/// Lays a killed miner down (hit by a rock, steam or a blast, or out of air; a fall into a pit is
	/// Behavior_MinerFalling); it plays the death, or when invincible, returns control.
	/// </summary>
	public class Behavior_MinerDeath : Behavior
	{
		private float m_fTipTime;
		private bool m_bRecover = false;
		public Behavior_MinerDeath(Entity e) : base(e)
		{
			Miner miner = e as Miner;
			miner.SetAnimation("Death", false);

			// Death always faces +Z with no yaw and raises the body to height 8, whichever way the
			// miner faced.
			Vector3 dir = miner.FaceDir;
			dir.X = 0.0f;
			dir.Y = 0.0f;
			dir.Z = 1.0f;
			miner.FaceDir = dir;

			Quaternion q = Quaternion.CreateFromAxisAngle(Vector3.Up, 0.0f);


			Vector3 pos = Entity.Transform.Position;
			pos.Y = 8;
			Entity.Transform.Position = pos;

			Entity.Transform.Rotation = q;
		}

		~Behavior_MinerDeath()
		{}

		public override void Start(Behavior lastBehavior)
		{
			if (CaveInGame.GameData.Invincible == false)
			{
				// Removing the collider stops further hits on the dead miner.
				Entity.Collider = null;
	
				// PlayerDeath is raised only when the miner did not come from a call-for-help or
				// another death, so one death reports once.
				if (lastBehavior is Behavior_MinerCallForHelp == false &&
					lastBehavior is Behavior_MinerDeath == false)
				{
					BasicEventInt ev = new BasicEventInt("PlayerDeath", Entity.OwnerID);
					CaveInGame.GameData.Event(ev);
				}
			}
			else
			{
				// When invincible, only a miner coming straight from player input recovers; the
				// swap happens on the next Update.
				if (lastBehavior is Behavior_MinerUserInput)
				{
					m_bRecover = true;
				}
			}
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			if (m_bRecover)
			{
				Entity.SetBehavior(new Behavior_MinerUserInput(Entity));
			}
			else
			{
				m_fTipTime += (float)elapsedTime.TotalSeconds;
				
				// Tips the body forward at a quarter turn per second for the first second, about
				// 90 degrees in all.
				if (m_fTipTime < 1)
				{
					Entity.Transform.PreRotate((float)((float)elapsedTime.TotalSeconds * Math.PI * -0.5),0,0);
				}
			}
		}

		public override void HandleCollision(Collider collider, Vector3 pt1, Vector3 pt2)
		{
		}

	}
}
