/*
 * Runs the trial-mode purchase screen. Update reveals a block of string-table text one line per
 * second with a fade-in, cycles sample photos with a camera flash, and reacts to A and B presses
 * on any of four gamepads. Pressing A tries to open the marketplace for that pad's signed-in
 * gamer; if that fails, a message overlay is raised, then the sign-in guide, and once the guide
 * closes the purchase is tried again. Leaving trial mode sends the game to the title screen, while
 * B returns to the main menu or title screen depending on where the screen was entered from.
 * Render draws the state Update has built, and draws only the background before base rendering
 * while an overlay is up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
    /// <summary>
    /// A very simple screen containing some text, and an example of how to
    /// trap the Back button.
    /// </summary>
    public class BuyMeScreen : Screen
    {
        #region Methods

        /// <summary>
        /// Set when A failed to start a purchase. It is consumed on the first Update after the
        /// guide is no longer visible, which retries BuyGamePressed for m_iPlayerIndex.
        /// </summary>
        private bool m_bWaitForSignIn;
        /// <summary>
        /// Asks the next Update without an overlay to open the sign-in guide once; it is cleared
        /// right after the call.
        /// </summary>
        private bool m_bShowSignIn;
        /// <summary>
        /// Decides where B leads: back to MainMenuScreen when true, otherwise to TitleScreen.
        /// </summary>
        private bool m_bFromMainMenu;

        private PlayerIndex m_iPlayerIndex;

        /// <summary>
        /// Stretched under each photo as its frame and over the newest photo as the fading flash.
        /// </summary>
        private Texture2D m_texBkg;
        private Texture2D m_texBackgd;

        public BuyMeScreen(Game game)
            : base(game)
        {
        }

        /// <summary>
        /// Records the caller's screen type and loads both textures on every entry, before the base
        /// class enters.
        /// </summary>
        public override void OnEnterScreen(Screen prevScreen)
        {
            if (prevScreen is MainMenuScreen)
            {
                m_bFromMainMenu = true;
            }
            else
            {
                m_bFromMainMenu = false;
            }
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\White");
            m_texBackgd = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Back2Back");
            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }


        /// <summary>
        /// Opens the marketplace and returns true only when a gamer is signed in on that pad and
        /// may buy content. With no signed-in gamer the lookup gives null, and the method returns
        /// false without showing anything.
        /// </summary>
        public bool BuyGamePressed(PlayerIndex playerIndex)
        {
            SignedInGamer signedInGamer = Gamer.SignedInGamers[playerIndex];
            if ((signedInGamer != null) && signedInGamer.Privileges.AllowPurchaseContent)
            {
                Guide.ShowMarketplace(playerIndex);
                return true;
            }
            return false;
        }

        bool m_bHeader = true;
        const int fMenuStartY = 450;
        const int fMenuSpacing = 40;
        /// <summary>
        /// String-table index of the first text line; the sentinel comment below explains where the
        /// run ends.
        /// </summary>
        const int iFirstTextString = 199;
        const float fLineSpacing = 32.0f;



        /// <summary>
        /// Holds at most two photos; the newest is last, so it is drawn last.
        /// </summary>
        List<Photo> m_Photos = new List<Photo>();
        int m_iPhoto;

        /// <summary>
        /// Photos sit 5 pixels in from the safe area's left edge, with their 288-pixel height
        /// ending 10 pixels above its bottom. The index cycles 1, 2, 3, 1, so the first call loads
        /// Try01 and the fourth loads Try01 again. The list is trimmed to two, and since every
        /// photo uses the same rectangle, the newest covers the one before it.
        /// </summary>
        void SnapPhoto()
        {
            int x = SafeArea.X + 5;
            int y = (SafeArea.Y + SafeArea.Height) - 288 - 10;
            Rectangle rc = new Rectangle(x, y, 512, 288);
            this.m_iPhoto++;
            if (this.m_iPhoto > 3)
            {
                this.m_iPhoto = 1;
            }
            this.m_Photos.Add(new Photo(String.Format("UI\\FrontEnd\\Try\\Try{0:D2}", this.m_iPhoto), rc));
            while (this.m_Photos.Count > 2)
            {
                this.m_Photos.RemoveAt(0);
            }
            Sound.PlayCue("UI_Camera");
        }

        /// <summary>
        /// One revealed text line: its string index, its vertical position, and an alpha that ramps
        /// from 0 to 1.
        /// </summary>
        class TextInfo
        {
            public int iString;
            public float fY;
            public float fA;
            public bool bHeader;
        }
        
       
        /// <summary>
        /// Seconds until the next line is revealed. Starting at zero makes the first line appear on
        /// the first frame that gets this far.
        /// </summary>
        float m_fNextLine = 0.0f;
        int m_iCurrentLine = 0;
        bool m_bHitEnd = false;

        List<TextInfo> m_TextList = new List<TextInfo>();

        /// <summary>
        /// Each early return hands control to base.Update until the overlay and guide are gone.
        /// Only then do the purchase retry, trial check, text reveal, input and photos advance, in
        /// that order.
        /// </summary>
        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // While an overlay is up, nothing on this screen advances; the base class alone runs.
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            if (m_bShowSignIn)
            {
                // The guide opens with one pane and accepts only online profiles.
                Guide.ShowSignIn(1, true);
                m_bShowSignIn = false;
                return base.Update(time, elapsedTime);
            }
            if (Guide.IsVisible)
            {
                return base.Update(time, elapsedTime);
            }

            // Runs only after the guide has closed, so a gamer who just signed in gets a second
            // purchase attempt. Its result is not checked here, because the trial-mode test below
            // decides whether to leave.
            if (m_bWaitForSignIn)
            {
                BuyGamePressed(m_iPlayerIndex);
                m_bWaitForSignIn = false;
            }

            // A completed purchase ends trial mode, so the screen leaves on the next frame that
            // reaches this check.
            if (!Guide.IsTrialMode)
                return new TitleScreen(GameInstance);

            float fElapsedTime = (float)elapsedTime.TotalSeconds;

            // Alpha grows by elapsed seconds, so each line fades in over one second; after 0.4
            // seconds it is 0.4.
            foreach (TextInfo TXI in m_TextList)
            {
                if (TXI.fA < 1.0f)
                {
                    TXI.fA = Math.Min(TXI.fA + fElapsedTime, 1.0f);
                }
            }

            if (!m_bHitEnd)
            {
                m_fNextLine -= fElapsedTime;
                if (m_fNextLine <= 0.0f)
                {
                    m_fNextLine = 1.0f;
                    TextInfo TXI = new TextInfo();
                    TXI.iString = m_iCurrentLine + iFirstTextString;
                    // Lines stack 32 pixels apart from the safe area top; the third line, index 2,
                    // shows string 201 at SafeArea.Y + 64.
                    TXI.fY = SafeArea.Y + (m_iCurrentLine * fLineSpacing);
                    TXI.fA = 0.0f;
                    // Only the first text line is a header. The flag is class state, so it stays
                    // false for the rest of the screen's life.
                    TXI.bHeader = m_bHeader;
                    m_bHeader = false;
                    m_iCurrentLine++;
                    // The text lines run from string 199 up to the first entry equal to "*****".
                    // That sentinel is never drawn, and once it is reached no more lines are
                    // added. A table without the sentinel would make the index run past its end.
                    if (CaveInGame.StringTable[TXI.iString] == "*****")
                    {
                        m_bHitEnd = true;
                    }
                    else
                    {
                        m_TextList.Add(TXI);
                    }
                }
            }

            if (Guide.IsTrialMode)
            {
                // The else-if chain handles only the lowest-numbered pad pressing A in a frame.
                if (XInputHelper.GamePads[PlayerIndex.One].APressed)
                {
                    if (BuyGamePressed(PlayerIndex.One))
                    {
                        return new TitleScreen(GameInstance);
                    }
                    // The purchase failed. The overlay with string 89 shows first, then the
                    // sign-in guide opens once the overlay is gone, and the purchase is retried
                    // when the guide closes.
                    m_bShowSignIn = true;
                    m_iPlayerIndex = PlayerIndex.One;
                    m_bWaitForSignIn = true;
                    overlay = new MessageOverlay(GameInstance, this, CaveInGame.StringTable[89], m_iPlayerIndex);
                }
                else if (XInputHelper.GamePads[PlayerIndex.Two].APressed)
                {
                    if (BuyGamePressed(PlayerIndex.Two))
                    {
                        return new TitleScreen(GameInstance);
                    }
                    m_bShowSignIn = true;
                    m_iPlayerIndex = PlayerIndex.Two;
                    m_bWaitForSignIn = true;
                    overlay = new MessageOverlay(GameInstance, this, CaveInGame.StringTable[89], m_iPlayerIndex);
                }
                else if (XInputHelper.GamePads[PlayerIndex.Three].APressed)
                {
                    if (BuyGamePressed(PlayerIndex.Three))
                    {
                        return new TitleScreen(GameInstance);
                    }
                    m_bShowSignIn = true;
                    m_iPlayerIndex = PlayerIndex.Three;
                    m_bWaitForSignIn = true;
                    overlay = new MessageOverlay(GameInstance, this, CaveInGame.StringTable[89], m_iPlayerIndex);
                }
                else if (XInputHelper.GamePads[PlayerIndex.Four].APressed)
                {
                    if (BuyGamePressed(PlayerIndex.Four))
                    {
                        return new TitleScreen(GameInstance);
                    }
                    m_bShowSignIn = true;
                    m_iPlayerIndex = PlayerIndex.Four;
                    m_bWaitForSignIn = true;
                    overlay = new MessageOverlay(GameInstance, this, CaveInGame.StringTable[89], m_iPlayerIndex);
                }
            }
            
            // B is checked on all four pads whether or not the game is in trial mode.
            if (XInputHelper.GamePads[PlayerIndex.One].BPressed ||
                XInputHelper.GamePads[PlayerIndex.Two].BPressed ||
                XInputHelper.GamePads[PlayerIndex.Three].BPressed ||
                XInputHelper.GamePads[PlayerIndex.Four].BPressed)
            {
                if (m_bFromMainMenu)
                {
                    return new MainMenuScreen(GameInstance);
                }
                return new TitleScreen(GameInstance);
            }

            // The first photo appears 5 seconds after entry and then every 10 seconds. Each snap
            // resets the flash to full strength.
            m_fTimer -= fElapsedTime;
            if (m_fTimer <= 0.0f)
            {
                m_fFlash = 1.0f;
                m_fTimer = 10.0f;
                SnapPhoto();
            }

            // The flash fades over one second while the photo timer keeps running.
            if (m_fFlash > 0.0f)
            {
                m_fFlash -= fElapsedTime;
            }

           
            return base.Update(time, elapsedTime);
        }
        class Photo
        {
            public Texture2D m_Tex;
            public Rectangle m_Rc;
            public Rectangle m_RcFrame;

            /// <summary>
            /// The frame extends 2 pixels left, right and above, and 10 below; a 512 by 288 photo
            /// gets a 516 by 300 frame.
            /// </summary>
            public Photo(string str, Rectangle rc)
            {
                m_Tex = CaveInTextureSet.LoadTexture(str);
                m_Rc = rc;
                m_RcFrame = new Rectangle(m_Rc.X - 2, m_Rc.Y - 2,m_Rc.Width + 4, m_Rc.Height + 12);
            }
        }

        float m_fFlash = 0.0f;
        float m_fTimer = 5.0f;

        public override void Render()
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphics.GraphicsDevice;

            Font.Begin();
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            
            device.RenderState.DepthBufferWriteEnable = false;

            // Clear the window to black
            Rectangle rw;
            rw.X = 0;
            rw.Y = 0;
            rw.Width = CaveInGame.FixedDrawingWidth;
            rw.Height = CaveInGame.FixedDrawingHeight;
            // rw covers the fixed drawing size, so the background stretches over the whole drawing
            // area.
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // Draw the background image
            SpriteBatch.Draw(m_texBackgd, rw, null, Color.White);

            // With an overlay up, only the background is drawn here. Both batches are closed
            // before base.Render so they are not left open.
            if (this.overlay != null)
            {
                // Flush any active spriteBatch
                SpriteBatch.End();
                Font.End();
                base.Render();
                return;
            }

            foreach (TextInfo TXI in m_TextList)
            {
                if (TXI.bHeader)
                {
                    Rectangle rc = new Rectangle();
                    Font.CalcTextRect(FontStyle.CaveDefault, CaveInGame.StringTable[TXI.iString], ref rc);
                    // A header that measures wider than the safe area in the default font is drawn
                    // in CaveDefault24 instead.
                    if (rc.Width > this.SafeArea.Width)
                    {
                        Font.Draw(FontStyle.CaveDefault24, SafeArea.X, (int)TXI.fY, CaveInGame.StringTable[TXI.iString],
                            new Vector4(1.0f, 1.0f, 1.0f, TXI.fA), FontFlags.Left);
                    }
                    else
                    {
                        Font.Draw(FontStyle.CaveDefault, SafeArea.X, (int)TXI.fY, CaveInGame.StringTable[TXI.iString],
                            new Vector4(1.0f, 1.0f, 1.0f, TXI.fA), FontFlags.Left);
                    }
                }
                else
                {
                    Font.Draw(FontStyle.Adventure16, SafeArea.X, (int)TXI.fY, CaveInGame.StringTable[TXI.iString],
                        new Vector4(1.0f, 1.0f, 1.0f, TXI.fA), FontFlags.Left);
                }
            }

            // Draw the Press A and Back icons at the bottom right
            int iControlX = SafeArea.X + SafeArea.Width - 16;
            // Controls are laid out right to left from 16 pixels inside the safe area's right
            // edge: the Back label, then the B icon 48 pixels further left. In trial mode the
            // string 73 label and the A icon follow, each step again shifting left by 48 plus any
            // label width.
            int iControlY = SafeArea.Y + SafeArea.Height - 32;

            Rectangle rc2 = new Rectangle();

            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rc2);
            iControlX -= rc2.Width;
            Font.Draw(FontStyle.Adventure16, iControlX, iControlY, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);

            iControlX -= 48;
            Font.Draw(FontStyle.Icons, iControlX, iControlY, "B", FontFlags.Left);


            
            if (Guide.IsTrialMode)
            {
                iControlX -= 48;
                Font.CalcTextRect(FontStyle.CaveDefaultSm, CaveInGame.StringTable[73], ref rc2);
                iControlX -= rc2.Width;
                Font.Draw(FontStyle.CaveDefaultSm, iControlX, iControlY, CaveInGame.StringTable[73], FontFlags.Left);

                iControlX -= 48;
                Font.Draw(FontStyle.Icons, iControlX, iControlY, "A", FontFlags.Left);
            }
            DrawPhotos();
            if( m_fFlash > 0.0f )
            {
                Vector4 vWhite = new Vector4( 1.0f,1.0f,1.0f,m_fFlash );
                // The flash covers the newest photo. The list is never empty here, because
                // m_fFlash only becomes positive in the same step that calls SnapPhoto.
                SpriteBatch.Draw(m_texBkg, m_Photos[m_Photos.Count - 1].m_Rc, null, new Color(vWhite));
            }

            SpriteBatch.End();
            Font.End();
            base.Render();
        }

        /// <summary>
        /// Each frame is drawn before its photo, so the white border shows only around the edges.
        /// </summary>
        private void DrawPhotos()
        {
            foreach (Photo ph in m_Photos)
            {
                SpriteBatch.Draw(m_texBkg, ph.m_RcFrame, null, Color.White);
                SpriteBatch.Draw(ph.m_Tex, ph.m_Rc, null, Color.White);
            }
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
        #endregion
    }
}
