/*
 * Shows the title screen and turns pad input into the next screen: Update returns the screen to
 * switch to, or base.Update to stay. Every 2 to 5 s a burst shakes the logo and spawns 20 crumble
 * particles that fall and fade; Render draws them with the logo and button prompts. While an
 * overlay such as the exit confirmation is open, both Update and Render defer to the base screen,
 * and the exit handler clears it again. Pressing Start begins a timed button-combo entry, tracked
 * across frames in the combo fields, that can open the storage screen directly. When muted, input
 * and prompts are skipped but the animation runs on.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;


namespace CaveIn
{
    /// <summary>
    /// First screen when game is started
    /// </summary>
    public class TitleScreen : FrontEndScreen
    {
        Texture2D m_texTitle;
        Texture2D m_texCrumble;

        /// <summary>
        /// Logo offset in pixels; each burst sets it to length 20 at a random angle, and Update
        /// damps it.
        /// </summary>
        Vector3 m_vShake = Vector3.Zero;
        /// <summary>
        /// Seconds until the next burst; the first one comes after 3 s.
        /// </summary>
        float m_fShake = 3.0f;


        /// <summary>
        /// One falling fragment. Update lowers a by elapsed seconds and adds s per second to y.
        /// Render uses x, y as the top-left of a 120 by 120 sprite and a as its alpha. A particle
        /// with a at or below zero is idle.
        /// </summary>
        public struct CrumbleParticle
        {
            public int x;
            public float y;
            public float a;
            public float s;
        }
        /// <summary>
        /// Twenty slots, all refilled together by each burst.
        /// </summary>
        private CrumbleParticle[] m_Particles = new CrumbleParticle[20];

        /// <summary>
        /// Set through SetMuted; when true, Update reads no input and Render draws no prompts or
        /// credits.
        /// </summary>
        private bool m_bMuted;

        /// <summary>
        /// Vertical shift of the burst area; puts its center 200 pixels above y = 360.
        /// </summary>
        const int k_iTitleCenterOffsetY = -200;
        
        #region Combo State

        /// <summary>
        /// Entry is running since a Start press; only presses on iComboPlayerIndex count,
        /// fComboTime is the idle time left before entry ends, and strCombo holds the letters so
        /// far.
        /// </summary>
        bool bComboStarted = false;
        PlayerIndex iComboPlayerIndex;
        float fComboTime = 0;
        string strCombo = "";

        #endregion

        public TitleScreen(Game game)
            : base(game)
        {
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            // Combo state is reset and both textures reloaded on every entry to the screen.
            strCombo = "";
            bComboStarted = false;

            m_texTitle = CaveInTextureSet.LoadTexture(@"UI\FrontEnd\Title_CaveIn_Lg");
            m_texCrumble = CaveInTextureSet.LoadTexture(@"Sprites\Crumble");
            base.OnEnterScreen(prevScreen);
        }
        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }
        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
       public void SetMuted(bool bVal)
        {
            m_bMuted = bVal;
        }
        /// <summary>
        /// Each entered letter restores the full one-second idle allowance.
        /// </summary>
        internal void AddCombo(string c)
        {
            strCombo+=c;
            fComboTime = 1.0f;
        }
        /// <summary>
        /// The previous player's storage container is released only when the active pad actually
        /// changes. Both the player and second-player index are then set to the same pad.
        /// </summary>
        public void SetActivePlayerIndex(PlayerIndex p)
        {
            if (CaveIn.Screen.GetActivePlayerIndex() != p)
            {
                CaveInGame.ReleasePlayerStorageContainer();
            }
            CaveIn.Screen.SetActivePlayerIndex(p);
            CaveIn.Screen.SetActivePlayer2Index(p);
        }
        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // With an overlay open, no animation or input runs here; all work is left to
            // base.Update.
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            float fts = (float)elapsedTime.TotalSeconds;
            for (int i = 0; i < m_Particles.Length; i++)
            {
                if (m_Particles[i].a > 0)
                {
                    m_Particles[i].a -= fts;
                    m_Particles[i].y += m_Particles[i].s * fts;
                }
            }

            // Flips the offset's sign and scales it each frame, so the logo swings back and forth
            // while settling. At 60 frames per second fts × 64 is about 1.07, capped to 0.9: 20
            // becomes -18, then 16.2. At 120 frames per second the factor is about 0.53, so it
            // settles faster.
            m_vShake *= -Math.Min(0.9f, fts * 4 * 16);

            m_fShake -= (float)elapsedTime.TotalSeconds;

            if (m_fShake <= 0)
            {
                // Next burst in 2 to 5 s.
                m_fShake = 2 + (float)(CaveInGame.GameData.Random.NextDouble()) * 3;

                m_vShake = Vector3.Transform(
                    new Vector3(20, 0, 0),
                    Matrix.CreateRotationZ((float)CaveInGame.GameData.Random.NextDouble() * (float)Math.PI * 2)
                    );

                // The burst area is 1050 by 50 centered on (640, 160): X = 640 - 525 = 115 and Y =
                // 360 - 25 - 200 = 135. Fragments therefore start with x from 115 to 1165 and y
                // from 135 to 185.
                Rectangle r = new Rectangle();
                r.Width = 1050;
                r.Height = 50;
                r.X = 640 - r.Width / 2;
                r.Y = 360 - r.Height / 2 + k_iTitleCenterOffsetY;

                for (int i = 0; i < 20; ++i)
                {
                    m_Particles[i].a = 1.0f;
                    m_Particles[i].x = (int)((float)r.X + ((float)r.Width * CaveInGame.GameData.Random.NextDouble()));
                    m_Particles[i].y = (float)((float)r.Y + ((float)r.Height * CaveInGame.GameData.Random.NextDouble()));
                    // Fall speed of 100 to 200 pixels per second; with a starting at 1, each
                    // fragment lasts about one second.
                    m_Particles[i].s = (float)CaveInGame.GameData.Random.NextDouble() * 100 + 100;
                }

                Sound.PlayCue("Rock_Crumble");
            }

            if (m_bMuted == false)
            {

                #region Magic Combo
                // Combo entry runs only outside trial mode. At most one input is taken per frame,
                // in the order listed, and the idle allowance drains only on frames with no listed
                // press.
                if (bComboStarted && Guide.IsTrialMode == false)
                {
                    if (XInputHelper.GamePads[iComboPlayerIndex].UpPressed)
                    {
                        AddCombo("u");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].DownPressed)
                    {
                        AddCombo("d");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].LeftPressed)
                    {
                        AddCombo("l");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].RightPressed)
                    {
                        AddCombo("r");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].APressed)
                    {
                        AddCombo("a");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].BPressed)
                    {
                        AddCombo("b");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].XPressed)
                    {
                        AddCombo("x");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].YPressed)
                    {
                        AddCombo("y");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].LeftTriggerPressed)
                    {
                        AddCombo("q");
                    }
                    else if (XInputHelper.GamePads[iComboPlayerIndex].RightTriggerPressed)
                    {
                        AddCombo("e");
                    }
                    else
                    {
                        fComboTime -= (float)elapsedTime.TotalSeconds;
                    }

                    // After a second without a press the entry ends. If anything was entered a
                    // sound plays and the letters are cleared; otherwise it ends silently.
                    if (fComboTime < 0)
                    {
                        if (strCombo.Length > 0)
                        {
                            Sound.PlayCue("Miner_Ahh");

                            strCombo = "";
                        }
                        bComboStarted = false;
                    }
                    else
                    {
                        // The string must match exactly: eight alternating left and right trigger
                        // presses with under a second between them. Letters only accumulate, so
                        // one wrong press keeps it from matching until the entry times out and
                        // clears. On a match this returns a storage screen leading to the world
                        // view rather than the main menu.
                        if (strCombo == "qeqeqeqe")
                        {
                            Sound.PlayCue("UI_Combo_Awesome");
                            return new PlayerStorageScreen(GameInstance, new WorldViewScreen(GameInstance));
                        }
                    }
                }
                #endregion

                // One action per frame: A on pads one to four in that order, then B on any pad,
                // then Start, then X in trial mode. The first match wins because the checks form
                // one else-if chain; the combo block above has already run this frame.
                if (XInputHelper.GamePads[PlayerIndex.One].APressed == true)
                {
                    this.PlaySound_Accept();
                    this.SetActivePlayerIndex(PlayerIndex.One);
                    return new MainMenuScreen(GameInstance);
                }
                else if (XInputHelper.GamePads[PlayerIndex.Two].APressed == true)
                {
                    this.PlaySound_Accept();
                    this.SetActivePlayerIndex(PlayerIndex.Two);
                    return new MainMenuScreen(GameInstance);
                }
                else if (XInputHelper.GamePads[PlayerIndex.Three].APressed == true)
                {
                    this.PlaySound_Accept();
                    this.SetActivePlayerIndex(PlayerIndex.Three);
                    return new MainMenuScreen(GameInstance);
                }
                else if (XInputHelper.GamePads[PlayerIndex.Four].APressed == true)
                {
                    this.PlaySound_Accept();
                    this.SetActivePlayerIndex(PlayerIndex.Four);
                    return new MainMenuScreen(GameInstance);
                }
                else if (XInputHelper.GamePads[PlayerIndex.One].BPressed == true ||
                        XInputHelper.GamePads[PlayerIndex.Two].BPressed == true ||

                        XInputHelper.GamePads[PlayerIndex.Three].BPressed == true ||
                        XInputHelper.GamePads[PlayerIndex.Four].BPressed == true)
                {
                    // Pressing B makes that pad the active player, releasing the previous player's
                    // storage, before asking to exit. The press was taken above, so the pad is told
                    // by its held button.
                    if (XInputHelper.GamePads[PlayerIndex.One].BHeld == true)
                    {
                        this.SetActivePlayerIndex(PlayerIndex.One);
                    }
                    else if (XInputHelper.GamePads[PlayerIndex.Two].BHeld == true)
                    {
                        this.SetActivePlayerIndex(PlayerIndex.Two);
                    }
                    else if (XInputHelper.GamePads[PlayerIndex.Three].BHeld == true)
                    {
                        this.SetActivePlayerIndex(PlayerIndex.Three);
                    }
                    else if (XInputHelper.GamePads[PlayerIndex.Four].BHeld == true)
                    {
                        this.SetActivePlayerIndex(PlayerIndex.Four);
                    }

                    // The handler is registered only while the confirmation is open;
                    // OnExitGameConfirm removes it and clears the overlay.
                    CaveInGame.GameData.RegisterEvent("ExitGameConfirm", new EventHandler(OnExitGameConfirm));
                    overlay = new YesNoMenu(GameInstance, this,
                        CaveInGame.StringTable[(int)CaveIn.Strings.ExitGame],
                        CaveInGame.StringTable[(int)CaveIn.Strings.Yes],
                        CaveInGame.StringTable[(int)CaveIn.Strings.No],
                        "ExitGameConfirm");
                }
                else if (XInputHelper.GamePads[PlayerIndex.One].StartPressed == true)
                {
                    // Start also makes that pad the active player and opens a one-second combo
                    // window for it.
                    this.SetActivePlayerIndex(PlayerIndex.One);
                    iComboPlayerIndex = PlayerIndex.One;
                    bComboStarted = true;
                    fComboTime = 1.0f;

                }
                else if (XInputHelper.GamePads[PlayerIndex.Two].StartPressed == true)
                {
                    this.SetActivePlayerIndex(PlayerIndex.Two);
                    iComboPlayerIndex = PlayerIndex.Two;
                    bComboStarted = true;
                    fComboTime = 1.0f;
                }
                else if (XInputHelper.GamePads[PlayerIndex.Three].StartPressed == true)
                {
                    this.SetActivePlayerIndex(PlayerIndex.Three);
                    iComboPlayerIndex = PlayerIndex.Three;
                    bComboStarted = true;
                    fComboTime = 1.0f;
                }
                else if (XInputHelper.GamePads[PlayerIndex.Four].StartPressed == true)
                {
                    this.SetActivePlayerIndex(PlayerIndex.Four);
                    iComboPlayerIndex = PlayerIndex.Four;
                    bComboStarted = true;
                    fComboTime = 1.0f;
                }
                else if (Guide.IsTrialMode == true)
                {
                    // Reached only when no A, B or Start press was found; any pad's X opens the
                    // purchase screen.
                    if (XInputHelper.GamePads[PlayerIndex.One].XPressed == true)
                    {
                        return new BuyMeScreen(GameInstance);
                    }
                    if (XInputHelper.GamePads[PlayerIndex.Two].XPressed == true)
                    {
                        return new BuyMeScreen(GameInstance);
                    }
                    if (XInputHelper.GamePads[PlayerIndex.Three].XPressed == true)
                    {
                        return new BuyMeScreen(GameInstance);
                    }
                    if (XInputHelper.GamePads[PlayerIndex.Four].XPressed == true)
                    {
                        return new BuyMeScreen(GameInstance);
                    }
                }
            }
            return base.Update(time, elapsedTime);
        }
        public override void Render()
        {
            IGraphicsDeviceService graphicsService =
                (IGraphicsDeviceService)GameInstance.Services.GetService(
                typeof(IGraphicsDeviceService));

            GraphicsDevice device = graphicsService.GraphicsDevice;

            // The base screen is drawn first, and with an overlay open nothing else is drawn.
            base.Render();

            if (overlay != null)
            {
                return;
            }
            Rectangle rect = new Rectangle();
            rect.Width = 1000;
            rect.Height = 475;
            // The 1000 by 475 logo is centered on (640, 360), raised 40 pixels and moved by the
            // shake offset truncated to whole pixels.
            rect.X = 640 - rect.Width / 2 + (int)m_vShake.X;
            rect.Y = 360 - rect.Height / 2 + (int)m_vShake.Y - 40;

            // Font and SpriteBatch are opened here and closed at the end in reverse order; every
            // path below reaches both End calls.
            Font.Begin();
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            // Depth writes are turned off for the 2D pass.
            device.RenderState.DepthBufferWriteEnable = false;

            Rectangle rcParticle = new Rectangle();
            rcParticle.Width = 120;
            rcParticle.Height = 120;
            rcParticle.X = 0;
            rcParticle.Y = 0;

            for (int i = 0; i < m_Particles.Length; i++)
            {
                if (m_Particles[i].a > 0)
                {
                    rcParticle.X = m_Particles[i].x;
                    rcParticle.Y = (int)m_Particles[i].y;

                    // Alpha follows the particle's remaining a: 0.5 gives 127 after truncation.
                    SpriteBatch.Draw(m_texCrumble, rcParticle, null, new Microsoft.Xna.Framework.Color(255, 255, 255, (int)(byte)(255 * m_Particles[i].a)));
                }
            }

            // Drawn after the particles, so the logo covers any fragment that overlaps it.
            SpriteBatch.Draw(m_texTitle, rect, null, new Microsoft.Xna.Framework.Color(255, 255, 255));

            if (m_bMuted == false)
            {
                // Prompts are laid out right to left from 16 pixels inside the safe area's right
                // edge. Each text is measured first so it ends at x, with 48 pixels for each icon
                // and gap.
                int x = SafeArea.X + SafeArea.Width - 16;
                int y = SafeArea.Y + SafeArea.Height - 32;

                Rectangle r = new Rectangle();
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)Strings.Quit], ref r);
                x -= r.Width;
                Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[(int)Strings.Quit], FontFlags.Left);
                x -= 48;
                Font.Draw(FontStyle.Icons, x, y, "B", FontFlags.Left);
                x -= 48;
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)CaveIn.Strings.Select], ref r);
                x -= r.Width;
                Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[(int)CaveIn.Strings.Select], FontFlags.Left);
                x -= 48;
                Font.Draw(FontStyle.Icons, x, y, "A", FontFlags.Left);
                if (Guide.IsTrialMode == true)
                {
                    // xbox LIVE arcade
                    y -= 48;
                    // The trial row sits 48 pixels higher and starts again from the right edge.
                    x = SafeArea.X + SafeArea.Width - 16;
                    Font.CalcTextRect(FontStyle.CaveDefaultSm, CaveInGame.StringTable[(int)Strings.Purchase], ref r);
                    x -= r.Width;
                    Font.Draw(FontStyle.CaveDefaultSm, x, y, CaveInGame.StringTable[(int)Strings.Purchase], FontFlags.Left);
                    x -= 48;
                    Font.Draw(FontStyle.Icons, x, y, "X", FontFlags.Left);
                }

                // credits
                Font.Draw(FontStyle.Adventure8, 
                    SafeArea.X + SafeArea.Width, SafeArea.Y,
                    CaveInGame.StringTable[(int)Strings.TitleScreen_Credit],
                    FontFlags.Right);
            }

                SpriteBatch.End();
            Font.End();


        }
        private void OnExitGameConfirm(Event e)
        {
            // Unregistering and clearing the overlay happen for both answers; only yes exits the
            // game.
            EventYesNo y = e as EventYesNo;
            CaveInGame.GameData.UnregisterEvent("ExitGameConfirm", new EventHandler(OnExitGameConfirm));
            overlay = null;

            if (y.m_bYesNo)
            {
                GameInstance.Exit();
            }
        }
    }
}
