/*
 * Shows battle results for five seconds from entry, then moves to GameState_ExitBattle with the
 * Death reason; every earlier frame returns null, which keeps this state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
   public class GameState_BattleResults : GameState
   {
      private float fTimer = 0;

      public GameState_BattleResults()
      {
      }
      ~GameState_BattleResults()
      {
      }

      public override void EnterState(GameState lastState)
      {
         // The five seconds start at entry rather than at construction.
         fTimer = 5;
      }

      public override void ExitState(GameState nextState)
      {
      }

      public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
      {
         fTimer -= (float)elapsedTime.TotalSeconds;

         if (fTimer <= 0)
         {
            return new GameState_ExitBattle(GameState_ExitBattle.ExitReason.Death);
         }

         return null;
      }
   }

}
