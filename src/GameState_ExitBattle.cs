/*
 * Leaves a battle. It turns the lights off and waits 3 seconds, then clears all entities. For
 * Restart it sets up a new battle with the same selected player and goes to GameState_StartBattle.
 * Exit and Death both go to GameState_BattleGameOver.
 */
using System;

namespace CaveIn
{
	public class GameState_ExitBattle : GameState
	{
		public enum ExitReason
		{
			Exit,
			Death,
			Restart,
		};
		private float fTimer = 0;
		private ExitReason m_reason;

		public GameState_ExitBattle(ExitReason reason)
		{
			m_reason = reason;
		}

		~GameState_ExitBattle()
		{
		}

		public override void EnterState(GameState lastState)
		{
			CaveInGame.GameData.Event(new Event("LightsOff"));
			fTimer = 3.0f;
		}

		public override void ExitState(GameState nextState)
		{
		}

		public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
		{
			fTimer -= (float)elapsedTime.TotalSeconds;
			if (fTimer <= 0)
			{
				CaveInGame.GameData.ClearEntities();
				if (m_reason == ExitReason.Restart)
				{
					CaveInGame.GameData.BattleGame(CaveInGame.GameData.PlayerSelected);
					return new GameState_StartBattle();
				}
				return new GameState_BattleGameOver();
			}
			return null;
		}
	}
}
