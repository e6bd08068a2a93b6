using System;

namespace CaveIn {
    /// <summary>
    /// Game State: Player is in the level
    /// </summary>
    public class GameState_Level : GameState {
        public GameState_Level() {
        }

        ~GameState_Level() {
        }

        /// <summary>
        /// Called when the game enters this state.
        /// </summary>
        /// <param name="lastState">
        /// The state that was previously active.
        /// </param>
        public override void EnterState(GameState lastState) {
            // Cleared on entry so an earlier exit cannot end this play on its first Update.
            bPlayerExit = false;

            //
            // Connect event handlers
            CaveInGame.GameData.RegisterEvent("PlayerExit", new EventHandler(OnPlayerExit));
            // Handlers are connected before PlayStarted and LightsOn are raised below.
            CaveInGame.GameData.RegisterEvent("PlayerDeath", new EventHandler(OnPlayerDeath));
            CaveInGame.GameData.RegisterEvent("RestartRequested", new EventHandler(OnRestartRequest));

            CaveInGame.GameData.Event(new Event("PlayStarted"));
            CaveInGame.GameData.Event(new Event("LightsOn"));
            // The first quake comes 5 to 15 seconds after entering.
            ResetQuakeTimer();
        }

        /// <summary>
        /// Called when we exit this state.
        /// </summary>
        /// <param name="nextState">
        /// The state that we are ENTERING.
        /// </param>
        public override void ExitState(GameState nextState) {
            // LightsOff and PlayEnded are raised while the handlers are still connected, mirroring
            // EnterState.
            CaveInGame.GameData.Event(new Event("LightsOff"));
            CaveInGame.GameData.Event(new Event("PlayEnded"));

            //
            // Disconnect event handlers
            CaveInGame.GameData.UnregisterEvent("PlayerExit", new EventHandler(OnPlayerExit));
            CaveInGame.GameData.UnregisterEvent("PlayerDeath", new EventHandler(OnPlayerDeath));
            CaveInGame.GameData.UnregisterEvent("RestartRequested", new EventHandler(OnRestartRequest));
        }

        private void ResetQuakeTimer() {
            // NextDouble is in [0,1), so the interval is in [5,15) seconds; 0.3 gives 8 seconds.
            fQuakeTimer = 5.0f + 10.0f * (float)CaveInGame.GameData.Random.NextDouble();
        }

        /// <summary>
        /// Handlers only set flags; Update decides the transition.
        /// </summary>
        private void OnPlayerExit(Event e) {
            bPlayerExit = true;
        }

        private void OnPlayerDeath(Event e) {
            bPlayerDeath = true;
        }

        private void OnRestartRequest(Event e) {
            bRestartReq = true;
        }
    
        /// <summary>
        /// Called each frame that we are active. The system only has
        /// one active state at a time.
        /// </summary>
        /// <param name="time">The current game time</param>
        /// <param name="elapsedTime">
        /// Amount of time that has passed since last Update.
        /// </param>
        /// <remarks>
        /// The state can request a state change by returning a
        /// new state object. Return "null" if you want to stay
        /// in the same state.
        /// </remarks>
        public override GameState Update(TimeSpan time, TimeSpan elapsedTime) {
            // At most one quake fires per Update. Overshoot is discarded: 0.01 s left minus a
            // 0.016 s frame fires, then a fresh full interval starts.
            fQuakeTimer -= (float)elapsedTime.TotalSeconds;
            if (fQuakeTimer < 0.0f) {
                CaveInGame.GameData.Event(new Event("CaveQuake"));
                ResetQuakeTimer();
            }

            // Exit takes priority over death, death over restart. The quake check runs first, so a
            // quake can fire in the same frame the state is left.
            if (bPlayerExit) {
                // Go into the exit level state.
                return new GameState_ExitLevel(GameState_ExitLevel.ExitReason.Exit);
            } else if (bPlayerDeath) {
                // The player has died.
                return new GameState_ExitLevel(GameState_ExitLevel.ExitReason.Death);
            } else if (bRestartReq) {
                // Restart
                return new GameState_ExitLevel(GameState_ExitLevel.ExitReason.Restart);
            }

            // Null keeps this state active.
            return null;
        }

        private bool bPlayerExit;
        private bool bPlayerDeath;
        private bool bRestartReq;
        private float fQuakeTimer;
    }
} //namespace CaveIn
