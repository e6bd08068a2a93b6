/*
 * Ends a level by tallying rescued miners, waiting, then settling lives and totals and picking the
 * next state. On entry it sends TallyStart. A Death exit just waits four seconds, while Exit and
 * Restart take NumRescued as a count of tally events and then wait two seconds. When both the
 * events and the timer are done, it clears entities. On Exit it advances the level and folds the
 * per-level counts into the totals; on Death or Restart it takes a life. It then goes to game over
 * at zero lives, or back to level start otherwise.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
   public class GameState_ExitLevel : GameState
   {
      private float fTimer = 0;
      public enum ExitReason { Exit, Death, Restart };
      private int iRescueEvents = 0;
      private float fRescueTimer = 1.0f;

      private ExitReason exitReason = ExitReason.Death;

      public GameState_ExitLevel(ExitReason reason)
      {
         exitReason = reason;
      }
      ~GameState_ExitLevel()
      {
      }
      
      public override void EnterState(GameState lastState)
      {
         CaveInGame.GameData.Event(new Event("TallyStart"));

         if(exitReason == ExitReason.Death)    // Death
         {
            fTimer = 4;
         }
         else     // Exit
         {
             iRescueEvents = CaveInGame.GameData.NumRescued;
             fTimer = 2;
         }
      }

      public override void ExitState(GameState nextState)
      {
      }

      public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
      {
         // Example with three rescued: MinerRescueTally fires at 1.0, 1.5 and 2.0 seconds, and
         // TallyEnd follows the last one. Only then does the two-second timer run, so the state
         // ends near 4.0 seconds.
         if (iRescueEvents > 0)
         {
            fRescueTimer -= (float)elapsedTime.TotalSeconds;
            if (fRescueTimer <= 0)
            {
               CaveInGame.GameData.Event(new Event("MinerRescueTally"));
               --this.iRescueEvents;
               fRescueTimer = 0.5f;
            }

            if (iRescueEvents == 0)
            {
               CaveInGame.GameData.Event(new Event("TallyEnd"));
            }
         }
         else
         {
            fTimer -= (float)elapsedTime.TotalSeconds;
         }

         if (fTimer <= 0 && iRescueEvents <= 0f)
         {
            CaveInGame.GameData.ClearEntities();

            if (exitReason == ExitReason.Exit)       // normal exit to next level
            {
               // trial
               if (Guide.IsTrialMode && CaveInGame.GameData.NextLevel > 20)
               {
                  // In trial mode, a next level above 20 sends play to level 997 instead.
                  CaveInGame.GameData.Level = 997;
               }
               else
               { 
                  CaveInGame.GameData.Level = CaveInGame.GameData.NextLevel;
               }
               CaveInGame.GameData.TotalRescued += CaveInGame.GameData.NumRescued;
               CaveInGame.GameData.NumRescued = 0;
               CaveInGame.GameData.TotalCasualties += CaveInGame.GameData.NumCasualties;
               CaveInGame.GameData.NumCasualties = 0;
            }
            if (exitReason == ExitReason.Death || exitReason == ExitReason.Restart)   // player died, then restart level, but knock down num lives, and don't advance level.
            {
               CaveInGame.GameData.NumLives--;
               CaveInGame.GameData.SaveData.iNumDeaths++;
            }

            if (CaveInGame.GameData.NumLives == 0)
            {
               return new GameState_GameOver();
            }
            else
            {
               return new GameState_StartLevel();
            }
         }

         return null;
      }
   }
}
