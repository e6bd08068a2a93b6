/*
 * Runs the battle phase of a match. On entering, it subscribes to player exit, death and restart
 * events and fires "PlayStarted". On exit, it fires "PlayEnded" and unsubscribes the same
 * handlers. The handlers only set flags, and Update reads those flags to choose the next state.
 * Update also raises a "CaveQuake" event every 5 to 15 seconds.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class GameState_Battle : GameState
    {
        bool bPlayerExit = false;
        bool bPlayerDeath = false;
        bool bRestartReq = false;

        float fQuakeTimer = 0;
        public GameState_Battle()
        {
        }

        ~GameState_Battle()
        {
        }

        public override void EnterState(GameState lastState)
        {
            bPlayerExit = false;
            // Register to listen for player events
            CaveInGame.GameData.RegisterEvent("PlayerExit", OnPlayerExit);
            CaveInGame.GameData.RegisterEvent("PlayerDeath", OnPlayerDeath);
            CaveInGame.GameData.RegisterEvent("RestartRequested", OnRestartRequest);

            // Fire game started event
            CaveInGame.GameData.Event(new Event("PlayStarted"));

            ResetQuakeTimer();
        }

        public override void ExitState(GameState nextState)
        {
            // Fire game ended event
            CaveInGame.GameData.Event(new Event("PlayEnded"));

            // Unregister for player events
            CaveInGame.GameData.UnregisterEvent("PlayerExit", OnPlayerExit);
            CaveInGame.GameData.UnregisterEvent("PlayerDeath", OnPlayerDeath);
            CaveInGame.GameData.UnregisterEvent("RestartRequested", OnRestartRequest);
        }

        private void ResetQuakeTimer()
        {
            // NextDouble is in [0, 1), so the delay is in [5, 15) seconds; a roll of 0.5 gives 10
            // seconds.
            fQuakeTimer = 5.0f + (10.0f * (float)CaveInGame.GameData.Random.NextDouble());
        }

        private void OnPlayerExit(Event e)
        {
            bPlayerExit = true;
        }
        private void OnPlayerDeath(Event e)
        {
            // The death event must be a BasicEventInt; any other type makes deathEvent null and the
            // Param read throws.
            BasicEventInt deathEvent = e as BasicEventInt;
            // The flag is set for every death event, including one whose Param is -1; that value
            // only skips the winner update.
            bPlayerDeath = true;

            // Only the first death with a real player number records a winner. Param 1 gives the
            // win to player index 0, and any other value gives it to index 1.
            if (CaveInGame.GameData.WinningPlayer == -1 && deathEvent.Param != -1)
            {
                if (deathEvent.Param == 1)
                {
                    CaveInGame.GameData.WinningPlayer = 0;
                    CaveInGame.GameData.Player1Wins++;
                }
                else
                {
                    CaveInGame.GameData.WinningPlayer = 1;
                    CaveInGame.GameData.Player2Wins++;
                }
            }
        }

        private void OnRestartRequest(Event e)
        {
            bRestartReq = true;
        }

        public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Frame time is subtracted in seconds; once it goes below zero, a quake fires and a
            // fresh random delay is drawn.
            fQuakeTimer -= (float)(elapsedTime.TotalSeconds);
            if (fQuakeTimer < 0.0f)
            {
                CaveInGame.GameData.Event(new Event("CaveQuake"));
                ResetQuakeTimer();
            }

            // If several flags are set in the same frame, exit wins over death, and death wins
            // over restart.
            if (bPlayerExit)
            {
                return new GameState_ExitBattle(GameState_ExitBattle.ExitReason.Exit);
            }
            else if (bPlayerDeath)
            {
                return new GameState_BattleResults();
            }
            else if (bRestartReq)
            {
                return new GameState_ExitBattle(GameState_ExitBattle.ExitReason.Restart);
            }
            // Returning null keeps the battle state active for another frame.
            return null;
        }

    }
}
