/*
 * Loads the map on entry, waits three seconds, and then moves to GameState_Survival. Returning
 * null from Update keeps the current state.
 */
using System;

namespace CaveIn
{
    public class GameState_StartSurvival : GameState
    {
        private float fTimer;

        #region Public Methods

        public GameState_StartSurvival()
        {
        }

        ~GameState_StartSurvival()
        {
        }
        #endregion

        public override void EnterState(GameState lastState)
        {
            // The countdown is reset on every entry, so re-entering restarts the full wait.
            fTimer = 3f;
            CaveInGame.GameData.LoadMap();
        }

        public override void ExitState(GameState nextState)
        {
        }

        public override GameState Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Counting down by frame time, one frame can overshoot below 0; any value at or below
            // 0 ends the wait.
            fTimer -= (float)elapsedTime.TotalSeconds;
            if (fTimer <= 0f)
            {
                return new GameState_Survival();
            }
            return null;
        }
    };
}
