/*
 * Final state of a survival game. It sets the game-over flag on entry and, because Update always
 * returns null, never leaves by itself.
 */
using System;

namespace CaveIn
{
	public class GameState_SurvivalGameOver : GameState
	{
		public GameState_SurvivalGameOver()
		{
		}

		~GameState_SurvivalGameOver()
		{
		}

		public override void EnterState(GameState lastState)
		{
			CaveInGame.GameData.GameOver = true;
		}

		public override void ExitState(GameState nextState)
		{
		}

		public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
		{
			return null;
		}
	}
}
