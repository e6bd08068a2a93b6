/*
 * Base class for menu and game screens. It owns a SpriteBatch built from the game's graphics
 * device, can host one overlay screen that receives its enter, exit, update and render calls, and
 * turns gamepad input into menu actions. Directional queries fire on a D-pad press, or on a
 * thumbstick push past 0.75 that fires only once until Update sees that axis back within 0.1 of
 * centre. Player indices and the player-two switch are static, so every screen reads the same
 * pads. An overlay is only updated and drawn when a subclass calls the base Update and Render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public abstract class Screen
    {
        /// <summary>
        /// The single nested screen driven through this one; it is set with SetOverlay and cleared
        /// by passing null.
        /// </summary>
        protected Screen overlay;
        /// <summary>
        /// Created in the constructor or on enter, and disposed and nulled on exit, so it is null
        /// between OnExitScreen and the next OnEnterScreen.
        /// </summary>
        protected SpriteBatch batch;
        protected Game game;
        /// <summary>
        /// Per-axis latches for the first and second player's left stick: true once the axis has
        /// returned near centre, cleared when a stick push is reported, so one push yields one menu
        /// step.
        /// </summary>
        private bool m_bXStickReleased = true;
        private bool m_bYStickReleased = true;
        private bool m_bXStickReleased2 = true;
        private bool m_bYStickReleased2 = true;

        /// <summary>
        /// Static, so the player selection and the second-player switch apply to every screen at
        /// once.
        /// </summary>
        static private bool m_AllowPlayerTwoScreenInput = false;
        static PlayerIndex ms_SelectedPlayerIndex = PlayerIndex.One;
        static PlayerIndex ms_SelectedPlayer2Index = PlayerIndex.Two;
        
        /// <summary>
        /// Default used when no game is passed: 1024x576 inset by 128 and 72, which is centred in
        /// 1280x720; the constructor replaces it with the viewport's title-safe area.
        /// </summary>
        Rectangle m_SafeArea = new Rectangle(128, 72, 1024, 576);
        public static void SetActivePlayerIndex(PlayerIndex p)
        {
            ms_SelectedPlayerIndex = p;
        }

        public static void SetActivePlayer2Index(PlayerIndex p)
        {
            ms_SelectedPlayer2Index = p;
        }

        public static void EnablePlayer2Input(bool bEnable)
        {
            m_AllowPlayerTwoScreenInput = bEnable;
        }

        /// <summary>
        /// Player two's pad is read when enabled here or when the game data says two players are
        /// playing.
        /// </summary>
        public static bool AllowPlayerTwoScreenInput()
        {
            return m_AllowPlayerTwoScreenInput || CaveInGame.GameData.TwoPlayers;
        }

        public static PlayerIndex GetActivePlayerIndex()
        {
            return ms_SelectedPlayerIndex;
        }

        public static PlayerIndex GetActivePlayer2Index()
        {
            return ms_SelectedPlayer2Index;
        }

        public Game GameInstance { get { return game; } }
        public SpriteBatch SpriteBatch { get { return batch; } }
        public Rectangle SafeArea { get { return m_SafeArea; } }

        /// <summary>
        /// With a null game no batch is created and the default safe area stays in place.
        /// </summary>
        public Screen(Game game)
        {
            this.game = game;
            if (game != null)
            {
                IGraphicsDeviceService graphics =
                    (IGraphicsDeviceService)game.Services.GetService(
                        typeof(IGraphicsDeviceService));
                batch = new SpriteBatch(graphics.GraphicsDevice);

                m_SafeArea = graphics.GraphicsDevice.Viewport.TitleSafeArea;
            }
        }

        /// <summary>
        /// Entering is reported with this screen as the previous one; replacing or clearing an
        /// overlay does not call OnExitScreen on the old one.
        /// </summary>
        public void SetOverlay(Screen screen)
        {
            overlay = screen;
            if (overlay != null)
            {
                overlay.OnEnterScreen(this);
            }
        }

        /// <summary>
        /// Recreates the batch that OnExitScreen disposed, then passes the same previous screen on
        /// to the overlay.
        /// </summary>
        public virtual void OnEnterScreen(Screen prevScreen)
        {
            if (batch == null)
            {
                IGraphicsDeviceService graphics =
                    (IGraphicsDeviceService)game.Services.GetService(
                        typeof(IGraphicsDeviceService));
                batch = new SpriteBatch(graphics.GraphicsDevice);
            }

            if (overlay != null)
            {
                overlay.OnEnterScreen(prevScreen);
            }
        }

        /// <summary>
        /// The overlay exits first, then the batch is released; the screen can be entered again
        /// because OnEnterScreen rebuilds the batch.
        /// </summary>
        public virtual void OnExitScreen(Screen nextScreen)
        {
            if (overlay != null)
            {
                overlay.OnExitScreen(nextScreen);
            }

            if (batch != null)
            {
                batch.Dispose();
                batch = null;
            }
        }

        /// <summary>
        /// Re-arms each stick latch when that axis is within 0.1 of centre; for example X at 0.05
        /// sets the X latch, while X at 0.3 leaves it as it was. Player two's latches are only
        /// re-armed while player-two input is allowed. Returns the overlay's result when there is
        /// an overlay, so a screen chosen by the overlay reaches the caller; otherwise it returns
        /// null.
        /// </summary>
        public virtual Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (Math.Abs(XInputHelper.GamePads[ms_SelectedPlayerIndex].ThumbStickLeftX) < 0.1f)
            {
                m_bXStickReleased = true;
            }

            if (Math.Abs(XInputHelper.GamePads[ms_SelectedPlayerIndex].ThumbStickLeftY) < 0.1f)
            {
                m_bYStickReleased = true;
            }

            if (AllowPlayerTwoScreenInput())
            {
                if (Math.Abs(XInputHelper.GamePads[ms_SelectedPlayer2Index].ThumbStickLeftX) < 0.1f)
                {
                    m_bXStickReleased2 = true;
                }

                if (Math.Abs(XInputHelper.GamePads[ms_SelectedPlayer2Index].ThumbStickLeftY) < 0.1f)
                {
                    m_bYStickReleased2 = true;
                }
            }

            if (overlay != null)
            {
                return overlay.Update(time, elapsedTime);
            }

            return null;
        }

        public virtual void Render()
        {
            if (overlay != null)
            {
                overlay.Render();
            }
        }

        /// <summary>
        /// Builds a new batch from the current graphics device, replacing the reference held so
        /// far.
        /// </summary>
        public virtual void OnCreateDevice()
        {
            IGraphicsDeviceService graphics =
                (IGraphicsDeviceService)game.Services.GetService(
                    typeof(IGraphicsDeviceService));
            batch = new SpriteBatch(graphics.GraphicsDevice);
        }

        /// <summary>
        /// Each of these plays a named cue through Sound, so Sound.Initialize must have run first.
        /// </summary>
        public void PlaySound_SelectChange()
        {
            Sound.PlayCue("UI_Click");
        }

        public void PlaySound_Accept()
        {
            Sound.PlayCue("UI_Back");
        }

        public void PlaySound_Back()
        {
            Sound.PlayCue("UI_Back");
        }

        /// <summary>
        /// Player one is checked first. D-pad right always fires and also clears the X latch, while
        /// the stick fires only if the latch is set, the pad is connected and X exceeds 0.75.
        /// Player two is checked the same way only if player one produced nothing. Example: a stick
        /// held at 0.9 fires on the first call and then not again until X drops below 0.1 in
        /// Update.
        /// </summary>
        public bool MenuRightPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].RightPressed)
            {
                m_bXStickReleased = false;
                return true;
            }

            if (m_bXStickReleased)
            {
                GamePadState state = XInputHelper.GamePads[ms_SelectedPlayerIndex].State;
                if (state.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayerIndex].ThumbStickLeftX > 0.75f))
                {
                    m_bXStickReleased = false;
                    return true;
                }
            }

            // Player two uses its own latches, so the two players' sticks are tracked
            // independently.
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].RightPressed)
                {
                    m_bXStickReleased2 = false;
                    return true;
                }

                if (m_bXStickReleased2)
                {   
                    if (XInputHelper.GamePads[ms_SelectedPlayer2Index].State.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayer2Index].ThumbStickLeftX > 0.75f))
                    {
                        m_bXStickReleased2 = false;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of MenuRightPressed with X below -0.75; it shares the X latch, so a left push
        /// also blocks a right push until the stick recentres.
        /// </summary>
        public bool MenuLeftPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].LeftPressed)
            {
                m_bXStickReleased = false;
                return true;
            }

            if (m_bXStickReleased)
            {
                GamePadState state = XInputHelper.GamePads[ms_SelectedPlayerIndex].State;
                if (state.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayerIndex].ThumbStickLeftX < -0.75f))
                {
                    m_bXStickReleased = false;
                    return true;
                }
            }

            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].LeftPressed)
                {
                    m_bXStickReleased2 = false;
                    return true;
                }

                if (m_bXStickReleased2)
                {
                    if (XInputHelper.GamePads[ms_SelectedPlayer2Index].State.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayer2Index].ThumbStickLeftX < -0.75f))
                    {
                        m_bXStickReleased2 = false;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the Y latch and fires when Y is below -0.75; positive Y counts as up here, as
        /// MenuUpPressed shows.
        /// </summary>
        public bool MenuDownPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].DownPressed)
            {
                m_bYStickReleased = false;
                return true;
            }

            if (m_bYStickReleased)
            {
                GamePadState state = XInputHelper.GamePads[ms_SelectedPlayerIndex].State;
                if (state.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayerIndex].ThumbStickLeftY < -0.75f))
                {
                    m_bYStickReleased = false;
                    return true;
                }
            }

            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].DownPressed)
                {
                    m_bYStickReleased2 = false;
                    return true;
                }

                if (m_bYStickReleased2)
                {
                    if (XInputHelper.GamePads[ms_SelectedPlayer2Index].State.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayer2Index].ThumbStickLeftY < -0.75f))
                    {
                        m_bYStickReleased2 = false;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same as MenuDownPressed but with D-pad up or Y above 0.75; both share the Y latch.
        /// </summary>
        public bool MenuUpPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].UpPressed)
            {
                m_bYStickReleased = false;
                return true;
            }

            if (m_bYStickReleased)
            {
                GamePadState state = XInputHelper.GamePads[ms_SelectedPlayerIndex].State;
                if (state.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayerIndex].ThumbStickLeftY > 0.75f))
                {
                    m_bYStickReleased = false;
                    return true;
                }
            }

            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].UpPressed)
                {
                    m_bYStickReleased2 = false;
                    return true;
                }

                if (m_bYStickReleased2)
                {
                    if (XInputHelper.GamePads[ms_SelectedPlayer2Index].State.IsConnected && (XInputHelper.GamePads[ms_SelectedPlayer2Index].ThumbStickLeftY > 0.75f))
                    {
                        m_bYStickReleased2 = false;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Button queries need no latch because the pad helper reports the press itself; player two
        /// is consulted only when allowed and when player one did not fire.
        /// </summary>
        public bool MenuSelectPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].APressed)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].APressed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the helper's AHeld state for player one, or for player two when allowed, rather
        /// than a single press.
        /// </summary>
        public bool MenuSelectHeld()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].AHeld)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].AHeld)
                {
                    return true;
                }
            }
            return false;
        }

        public bool MenuBackPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].BPressed)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].BPressed)
                {
                    return true;
                }
            }
            return false;
        }

        public bool MenuBackHeld()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].BHeld)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].BHeld)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Function 1 is the X button and function 2 below is the Y button, with the same
        /// player-two rule.
        /// </summary>
        public bool MenuFunction1Pressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].XPressed)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].XPressed)
                {
                    return true;
                }
            }
            return false;
        }

        public bool MenuFunction2Pressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].YPressed)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].YPressed)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Start button query, checked for player one and then, if allowed, for player two.
        /// </summary>
        public bool MenuStartPressed()
        {
            if (XInputHelper.GamePads[ms_SelectedPlayerIndex].StartPressed)
            {
                return true;
            }
            if (AllowPlayerTwoScreenInput())
            {
                if (XInputHelper.GamePads[ms_SelectedPlayer2Index].StartPressed)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
