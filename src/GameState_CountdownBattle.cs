/*
 * Battle countdown state. On entry it turns the lights on and starts a 1-second timer. Each time
 * the timer expires it sends a "CountDown" event. The first expiry resets the timer to 3 seconds,
 * and the second, about 4 seconds in, moves to GameState_Battle. Returning null from Update keeps
 * the current state.
 */
using System;

namespace CaveIn
{
	public class GameState_CountdownBattle : GameState
	{
		private float fTimer = 0;
		private int iCountdown = 2;

		public GameState_CountdownBattle()
		{
		}

		~GameState_CountdownBattle()
		{
		}

		public override void EnterState(GameState lastState)
		{
			CaveInGame.GameData.Event(new Event("LightsOn"));
			iCountdown = 2;
			fTimer = 1.0f;
		}

		public override void ExitState(GameState nextState)
		{
		}

		public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
		{
			fTimer -= (float)elapsedTime.TotalSeconds;
			if (fTimer <= 0)
			{
				CaveInGame.GameData.Event(new Event("CountDown"));
				iCountdown--;
				if (iCountdown == 0)
				{
					return new GameState_Battle();
				}
				fTimer = 3.0f;
			}
			return null;
		}
	}
}
