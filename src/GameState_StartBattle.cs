/*
 * Starts a battle: entering picks and loads a random level, then one second later the state moves
 * to the battle countdown.
 */
using System;

namespace CaveIn
{
	public class GameState_StartBattle : GameState
	{
		static Random Random = new Random();
		
		float fTimer = 0.0f;

		public GameState_StartBattle()
		{			
		}
				
		~GameState_StartBattle()
		{
		}
		
		public override void EnterState( GameState lastState )
		{
			fTimer = 1.0f;
			
			CaveInGame.GameData.WinningPlayer = -1;
			// Random.Next(11) returns 0..10, so the level is one of 985 through 995.
			CaveInGame.GameData.Level = 985 + Random.Next(11);
			CaveInGame.GameData.LoadMap();

		
		}
				
		public override void ExitState( GameState nextState )
		{
		
		}
				
		public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
		{
			fTimer -= (float)elapsedTime.TotalSeconds;
			if( fTimer <= 0.0f )
			{
				return new GameState_CountdownBattle();
			}
			
			// Returning null keeps this state active for another frame.
			return null;
		}
				

	}
}
