/*
 * Shows the end-of-game results screen. Music and a background play while one statistic at a time
 * slides in from the left, holds for 5 s, and slides out to the right, cycling through seven
 * lines. Every 10 s a new photo is dropped at a random place with a white flash, up to 17 photos,
 * and at most the 8 newest stay on screen. Pressing select records the win and returns to the main
 * menu. Leaving the screen stops and disposes the music.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class ResultsScreen : Screen
    {
        /// <summary>
        /// A loaded photo texture with its target rectangle and a frame 2 px wider on the left, top
        /// and right and 10 px deeper at the bottom.
        /// </summary>
        class Photo
        {
            #region Public Members

            public Texture2D m_Tex;
            public Rectangle m_Rc;
            public Rectangle m_RcFrame;

            public Photo(string str, Rectangle rc)
            {
                m_Tex = CaveInTextureSet.LoadTexture(str);
                m_Rc = rc;
                // For example, rc (100,50,600,338) gives a frame of (98,48,604,350).
                m_RcFrame = new Rectangle(m_Rc.X - 2, m_Rc.Y - 2, m_Rc.Width + 4, m_Rc.Height + 12); 
            }
            #endregion
        };
        /// <summary>
        /// Flash opacity: set to 1 when a photo is taken and reduced by elapsed seconds.
        /// </summary>
        private float m_fFlash;
        private Texture2D m_texBkg, m_texBkg2;
        private Cue m_Music;
        private int m_iPhoto;
        /// <summary>
        /// Seconds until the next photo, so the first photo appears 10 s after entry.
        /// </summary>
        private float m_fTimer = 10f;
        private int m_iCenterInfo;
        /// <summary>
        /// DrawResults uses entries 1 to 6 as labels for the statistic lines.
        /// </summary>
        private string[] s_strMenu = new string[] { 
            CaveInGame.StringTable[52], 
            CaveInGame.StringTable[38], 
            CaveInGame.StringTable[96], 
            CaveInGame.StringTable[53], 
            CaveInGame.StringTable[54], 
            CaveInGame.StringTable[55],
            CaveInGame.StringTable[56],
            CaveInGame.StringTable[59]};
        private System.Collections.Generic.List<Photo> m_Photos = new System.Collections.Generic.List<Photo>();
        /// <summary>
        /// Slide phase from -1 to 1: -1 is off to the left, 0 is centered, 1 is off to the right.
        /// </summary>
        private float m_fCenter = -1.0f;
        private float m_fCenterTimer = 5.0f;
        /// <summary>
        /// Seconds of background fade. The drawn alpha stays 1 until this drops below 1, so the
        /// background dims to half during the tenth second.
        /// </summary>
        private float m_fBkgAlpha = 10.0f;
        
        #region Public Methods

        public ResultsScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
        }

        private void SnapPhoto()
        {
            // Random.Next excludes the upper bound, so x falls in [X, X+330) and y in [Y+30,
            // Y+120) of the safe area.
            int iX = CaveInGame.GameData.Random.Next(SafeArea.X, SafeArea.X + 330); 
            int iY = CaveInGame.GameData.Random.Next(SafeArea.Y + 30, SafeArea.Y + 120);
            Rectangle rc = new Rectangle(iX, iY, 600, 338);
            // The count is incremented before formatting, so the first photo loads Final01 and the
            // 17th loads Final17.
            m_Photos.Add(new Photo(string.Format("UI\\FrontEnd\\Final\\Final{0:D2}", ++m_iPhoto), rc));
            // The oldest photo is dropped first, so the list is capped at 8.
            while (m_Photos.Count > 8)
            {
                m_Photos.RemoveAt(0);
            }
            Sound.PlayCue("UI_Camera");
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            // Music is started only if none is held. OnExitScreen disposes it and clears the
            // field, so a later entry starts it again.
            if (null == m_Music)
            {
                m_Music = Sound.Play("Music_YumiKitty");
            }
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\White");
            m_texBkg2 = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\FinalScreen");
            Sound.PlayCue("UI_Finish");

            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            if (null != m_Music)
            {
                if (!m_Music.IsDisposed)
                {
                    if (m_Music.IsPlaying)
                    {
                        Sound.Stop(m_Music);
                    }
                    m_Music.Dispose();
                }
                m_Music = null;
            }
            
            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(System.TimeSpan time, System.TimeSpan elapsedTime)
        {
            float fSeconds = (float)elapsedTime.TotalSeconds;
            // Select is checked before any timers run, and it leaves the screen at once.
            if (this.MenuSelectPressed())
            {
                CaveInGame.GameData.PlayerBeatGame(); // record that the player won
                return new MainMenuScreen(GameInstance);
            }

            m_fTimer -= fSeconds;
            if (m_fTimer <= 0f)
            {
                // m_iPhoto counts the photos taken, so this allows exactly 17. After the last one
                // the timer just keeps falling below 0.
                if (m_iPhoto < 17)
                {
                    m_fFlash = 1f;
                    m_fTimer = 10f;
                    SnapPhoto();
                }
            }

            if (m_fFlash > 0f)
            {
                m_fFlash -= fSeconds;
            }

            // A cycle of about 7 s: the phase goes from -1 to 0 in 1 s, is held at 0 for 5 s, and
            // goes from 0 to 1 in 1 s. It then resets to -1 and advances the line index, which
            // wraps from 6 back to 0.
            if (m_fCenter < 0f)
            {
                m_fCenter += fSeconds;
            }
            else if (m_fCenterTimer > 0)
            {
                m_fCenter = 0f;
                m_fCenterTimer -= fSeconds;
            }
            else if (m_fCenter < 1f)
            {
                m_fCenter += fSeconds;
            }
            else
            {
                m_fCenter = -1f;
                m_fCenterTimer = 5f;
                if (++m_iCenterInfo > 6)
                {
                    m_iCenterInfo = 0;
                }
            }

            if (m_fBkgAlpha > 0f)
            {
                m_fBkgAlpha -= fSeconds;
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            #region Set up render states

            IGraphicsDeviceService graphicsService =
                (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphicsService.GraphicsDevice;

            Viewport vp = device.Viewport;

            // setup the camera
            CaveInGame.Camera.LookAt = new Vector3(432, 64, 216);
            // Wide view limits keep the fixed results camera from being clamped.
            CaveInGame.Camera.ViewPositionMin = new Vector3(-9999, -9999, -9999);
            CaveInGame.Camera.ViewPositionMax = new Vector3(9999, 9999, 9999);
            CaveInGame.Camera.ViewPosition = new Vector3(432, 200, 432);

            /* setup some render states 
             * we don't really depend on the existing render states, other than depth buffering,
             * so it's ok to bash them here */

            device.RenderState.AlphaTestEnable = false;
            device.RenderState.AlphaBlendEnable = false;
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            device.RenderState.DepthBufferWriteEnable = true;

            // set the whole backbuffer as the viewport
            vp.X = 0;
            vp.Y = 0;
            vp.Width = CaveInGame.FixedDrawingWidth;
            vp.Height = CaveInGame.FixedDrawingHeight;
            device.Viewport = vp;

            // clear back buffer and depth buffer
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            #endregion

            #region Do 2D drawing

            // ready the sprite batch for 2D rendering
            device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = false;
            // Text and sprites are drawn with alpha blending, with depth writes turned off just
            // above.
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            // prepare the font
            Font.Begin();

            // background
            float alpha = System.Math.Max(System.Math.Min(1, m_fBkgAlpha), 0) * 0.5f + 0.5f;
            Vector4 vColor = new Vector4(1.0f, 1.0f, 1.0f, alpha);
            SpriteBatch.Draw(m_texBkg2, new Rectangle(0, 0, CaveInGame.FixedDrawingWidth, CaveInGame.FixedDrawingHeight), new Color(vColor));

            DrawResults();

            DrawPhotos();

            if (m_fFlash > 0f)
            {
                Vector4 v = new Vector4(1.0f, 1.0f, 1.0f, m_fFlash);
                // m_fFlash only becomes positive in the same step that SnapPhoto adds a photo, so
                // the list is not empty here. The flash covers the newest photo.
                SpriteBatch.Draw(m_texBkg, m_Photos[m_Photos.Count - 1].m_Rc, new Color(v));
            }

            // The prompt is right-aligned 16 px inside the safe area. Its button icon sits 48 px
            // to the left of the text and 8 px higher.
            int iX = SafeArea.X + SafeArea.Width - 16;
            int iY = SafeArea.Y + SafeArea.Height - 32;

            Rectangle rc = new Rectangle();
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[57], ref rc);
            iX -= rc.Width;
            Font.Draw(FontStyle.Adventure16, iX, iY + 8, CaveInGame.StringTable[57], FontFlags.Left);
            iX -= 48;
            Font.Draw(FontStyle.Icons, iX, iY, "A", FontFlags.Left);

            // flush the sprite batch
            SpriteBatch.End();
            Font.End();

            #endregion

            base.Render();
        }

        private void DrawPhotos()
        {
            // Drawn oldest first, so newer photos overlap older ones. Each is a white frame with
            // the photo on top.
            foreach (Photo photo in m_Photos)
            {
                SpriteBatch.Draw(m_texBkg, photo.m_RcFrame, Color.White);
                SpriteBatch.Draw(photo.m_Tex, photo.m_Rc, Color.White);
            }
        }

        private void DrawResults()
        {
            SaveData p = CaveInGame.GameData.SaveData;
            int iX = 640;
            // iCenterX = 640 + m_fCenter * 640, which gives 0 at -1, 640 at 0 and 1280 at 1. The
            // alpha is 1 - |m_fCenter|, so the text is opaque only when centered.
            int iCenterX = (int)(iX + m_fCenter * iX);
            int iY = SafeArea.Y + SafeArea.Height - 80;
            Vector4 vColor = new Vector4(1, 1, 1, 1 - System.Math.Abs(m_fCenter));

            switch (m_iCenterInfo)
            {
                default: break;
                case 0: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, CaveInGame.StringTable[52], vColor, FontFlags.Center); break;
                case 1: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, string.Format("{0:S} {1:D}", s_strMenu[1], p.iScore), vColor, FontFlags.Center); break;
                case 2: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, string.Format("{0:S} {1:D}", s_strMenu[2], p.iBestScore), vColor, FontFlags.Center); break;
                case 3: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, string.Format("{0:S} {1:D}", s_strMenu[3], p.iNumRescued), vColor, FontFlags.Center); break;
                case 4: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, string.Format("{0:S} {1:D}", s_strMenu[4], p.iNumCasualties), vColor, FontFlags.Center); break;
                // The displayed death count is iNumDeaths + 1.
                case 5: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, string.Format("{0:S} {1:D}", s_strMenu[5], p.iNumDeaths + 1), vColor, FontFlags.Center); break;
                // Playtime is truncated to whole units before being formatted.
                case 6: Font.Draw(FontStyle.CaveDefault, iCenterX, iY, string.Format("{0:S} {1:S}", s_strMenu[6], Utils.BuildTimeString((int)p.fTotalPlaytime)), vColor, FontFlags.Center); break;
            }
        }

        #endregion
    };
}
