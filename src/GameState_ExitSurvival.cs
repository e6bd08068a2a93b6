/*
 * Waits three seconds after a survival session ends, then clears all entities and picks the next
 * state. A Restart starts a fresh single-player or co-op survival game with the same selected
 * player and returns GameState_StartSurvival. Exit and Death both lead to
 * GameState_SurvivalGameOver.
 */
using System;
using Microsoft.Xna.Framework;

namespace CaveIn
{
    public class GameState_ExitSurvival : GameState
    {
        public enum ExitReason
        {
            Exit,
            Death,
            Restart,
        }

        float fTimer;
        ExitReason m_reason;

        public GameState_ExitSurvival(ExitReason reason)
        {
            m_reason = reason;
        }

        ~GameState_ExitSurvival()
        {
        }

        public override void EnterState(GameState lastState)
        {
            // The delay is set on entering rather than in the constructor, so it counts from when
            // this state becomes active.
            fTimer = 3.0f;
        }

        public override void ExitState(GameState nextState)
        {
        }

        public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
        {
            fTimer -= (float)elapsedTime.TotalSeconds;

            if (fTimer <= 0.0f)
            {
                // Remove all entities.
                CaveInGame.GameData.ClearEntities();

                if (m_reason == ExitReason.Restart)
                {
                    if (CaveInGame.GameData.IsSurvivalModeSinglePlayer())
                    {
                        CaveInGame.GameData.SurvivalGame(CaveInGame.GameData.PlayerSelected);
                    }
                    else
                    {
                        CaveInGame.GameData.SurvivalGameCoop(CaveInGame.GameData.PlayerSelected);
                    }

                    return new GameState_StartSurvival();
                }

                return new GameState_SurvivalGameOver();
            }

            // Returning null keeps this state active for another frame.
            return null;
        }
    }
}
