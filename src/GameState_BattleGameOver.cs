/*
 * Entering this state sets the game's GameOver flag. Leaving it does nothing, and Update returns
 * null on every call.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class GameState_BattleGameOver : GameState
    {
        public GameState_BattleGameOver()
            : base()
        {
            // EMPTY
        }

        ~GameState_BattleGameOver()
        {
            // EMPTY
        }

        public override void EnterState(GameState lastState)
        {
            CaveInGame.GameData.GameOver = true;
        }

        public override void ExitState(GameState nextState)
        {
            // EMPTY
        }
        
        public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
        {
            return null;
        }
    }
}
