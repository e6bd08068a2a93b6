/*
 * Removes its entity from the game after a countdown: fTimer starts at 15 seconds, each Update
 * subtracts the frame's elapsed seconds, and once the timer reaches zero or below the entity is
 * removed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace CaveIn
{
	public class Behavior_CollapseTemp : Behavior
	{
		private float fTimer = 15.0f;

		public Behavior_CollapseTemp(Entity e) : base(e)
		{
		}

		~Behavior_CollapseTemp()
		{}

		public override void Start(Behavior lastBehavior)
		{
			base.Start(lastBehavior);
		}

		public override void End(Behavior nextBehavior)
		{
			base.End(nextBehavior);
		}

		public override void Update(TimeSpan time, TimeSpan elapsedTime)
		{
			float fElapsedSeconds = (float)elapsedTime.TotalSeconds;
			
			fTimer -= fElapsedSeconds;
			
			if (fTimer <= 0)
			{
				CaveInGame.GameData.RemoveEntity(Entity);
			}

			base.Update(time, elapsedTime);
		}

	}
}
