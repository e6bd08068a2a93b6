/*
 * A help screen that cycles through six how-to-play panes, eight seconds each. OnEnterScreen loads
 * its textures before calling the base. Update advances a pane timer and a wrapping phase value,
 * and returns a new HelpOptionsScreen when back is pressed. Render draws the how-to image, then
 * darkens every cell of a 3×2 grid except the current pane. On top of that it draws the pane's
 * caption, a controller diagram with labels, and the back prompt. While an overlay is active,
 * Update skips all of its own logic and defers to the base.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
#region HowToScreen
    /// <summary>
    /// Screen showing how to play
    /// </summary>
    public class HowToScreen : FrontEndScreen
    {
        private const int fMenuStartY = 450;
        /// <summary>
        /// Vertical gap between the two labels on the diagram's right side.
        /// </summary>
        private const int fMenuSpacing = 40;
        /// <summary>
        /// Inset in pixels of the how-to image from the top-left corner; it is also the origin of
        /// the blackout grid.
        /// </summary>
        private const int kMargin = 128;

        private Microsoft.Xna.Framework.Graphics.Texture2D m_texBlack;
        private Microsoft.Xna.Framework.Graphics.Texture2D m_texRock;
        private Microsoft.Xna.Framework.Graphics.Texture2D m_texHTP;
        private Microsoft.Xna.Framework.Graphics.Texture2D m_texCtrl;
        /// <summary>
        /// Built from the string table when the screen is constructed. Index 1 is the title, 2–7
        /// are the captions for panes 0–5, and 8–11 are the controller labels.
        /// </summary>
        private string[] s_strMenu = { CaveInGame.StringTable[40],
                                       CaveInGame.StringTable[6],
                                       CaveInGame.StringTable[41],
                                       CaveInGame.StringTable[42],
                                       CaveInGame.StringTable[43],
                                       CaveInGame.StringTable[44],
                                       CaveInGame.StringTable[45],
                                       CaveInGame.StringTable[46],
                                       CaveInGame.StringTable[47],
                                       CaveInGame.StringTable[48],
                                       CaveInGame.StringTable[49],
                                       CaveInGame.StringTable[50],
                                       };

        private const float kTimePerPane = 8.0f;

        /// <summary>
        /// Phase in radians. It advances one full turn per second and is kept at or below 2π.
        /// </summary>
        private float m_fParam = 0.0f;

        /// <summary>
        /// Ranges 0–5. It selects both the caption and the grid cell that stays undimmed.
        /// </summary>
        private int m_iCurrentPane = 0;

        /// <summary>
        /// Counts down in seconds; it reaches zero once per pane.
        /// </summary>
        private float m_fPaneTimer = kTimePerPane;

        public HowToScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBlack = CaveInTextureSet.LoadTexture("UI\\black");
            m_texHTP   = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\HowToPlay");
            m_texRock  = CaveInTextureSet.LoadTexture("UI\\rock_grey");
            m_texCtrl  = CaveInTextureSet.LoadTexture("UI\\Controller\\con_front_ortho2");
            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            // Both the phase and the pane timer use the seconds elapsed since the last frame.
            float fTime = (float)elapsedTime.TotalSeconds;

            m_fParam += (float)Math.PI * 2 * fTime;
            while (m_fParam > ((float)Math.PI * 2)) { m_fParam -= (float)Math.PI * 2; }

            m_fPaneTimer -= fTime;
            // The timer resets to the full eight seconds rather than carrying over the overshoot,
            // so each pane lasts at least kTimePerPane.
            if (m_fPaneTimer <= 0.0f)
            {
                ++m_iCurrentPane;
                m_fPaneTimer = kTimePerPane;

                // Six panes match the six cells in DrawBlackOut and the captions at 2–7. After
                // pane 5 the cycle returns to 0.
                if (m_iCurrentPane >= 6)
                {
                    m_iCurrentPane = 0;
                }
            }

            if (MenuBackPressed())
            {
                PlaySound_Back();
                // A fresh screen is returned, so the pane position is not kept when this screen is
                // entered again.
                return new HelpOptionsScreen(GameInstance);
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            Microsoft.Xna.Framework.Graphics.IGraphicsDeviceService graphicsService =
            (Microsoft.Xna.Framework.Graphics.IGraphicsDeviceService)GameInstance.Services.GetService(
            typeof(Microsoft.Xna.Framework.Graphics.IGraphicsDeviceService));
            Microsoft.Xna.Framework.Graphics.GraphicsDevice graphicsDevice = graphicsService.GraphicsDevice;

            base.Render();

            // draw rest of ui
            Font.Begin();

            SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.AlphaBlend);

            graphicsDevice.RenderState.DepthBufferWriteEnable = false;

            // How-to-play image
            Microsoft.Xna.Framework.Rectangle rect = new Microsoft.Xna.Framework.Rectangle();
            rect.X      = kMargin;
            rect.Y      = kMargin;
            // The image starts at kMargin but its size is taken from the safe area's far edges.
            // For example, a safe-area right edge of 1216 gives width 1216 − 256 = 960, so the
            // image spans x 128 to 1088.
            rect.Width  = (SafeArea.X + SafeArea.Width)  - (kMargin * 2);
            rect.Height = (SafeArea.Y + SafeArea.Height) - (kMargin * 2);

            SpriteBatch.Draw(m_texHTP, rect, null, Microsoft.Xna.Framework.Color.White);

            // Drawn after the image, so the dimming sits over it but under the text.
            DrawBlackOut();

            // Title
            Font.Draw(FontStyle.CaveDefault, 640, SafeArea.Y + 4, s_strMenu[1], FontFlags.Center);

            // The caption is wrapped to the safe-area width in a 100-pixel band at the bottom. It
            // uses string 2 + pane.
            Font.DrawWrap(FontStyle.Adventure16, 640, SafeArea.Y + SafeArea.Height - 100, SafeArea.Width, 100, s_strMenu[2 + m_iCurrentPane], Microsoft.Xna.Framework.Color.White.ToVector4(), FontFlags.Center);

            int iControllerOffset = 0;
            // For panes 0–2 the controller diagram and all four of its labels move down 170 pixels
            // together.
            if (m_iCurrentPane < 3)
            {
                iControllerOffset = 170;
            }
            Microsoft.Xna.Framework.Rectangle rectController = new Microsoft.Xna.Framework.Rectangle();

            rectController.Width  = 512;
            rectController.Height = 512;
            rectController.X      = 384;
            rectController.Y      = -30 + iControllerOffset;
            SpriteBatch.Draw(m_texCtrl, rectController, null, Microsoft.Xna.Framework.Color.White);

            Font.Draw(
                FontStyle.Adventure16,
                465,
                170 + iControllerOffset,
                s_strMenu[8],
                FontFlags.Right);

            Font.Draw(
                FontStyle.Adventure16,
                810,
                170 + iControllerOffset,
                s_strMenu[9],
                FontFlags.Left);
    

            Font.Draw(
                FontStyle.Adventure16,
                640,
                335 + iControllerOffset,
                s_strMenu[10],
                FontFlags.Center);

            // This label sits fMenuSpacing below the right-hand label above it.
            Font.Draw(
                FontStyle.Adventure16,
                810,
                170 + iControllerOffset + fMenuSpacing,
                s_strMenu[11],
                FontFlags.Left);

            // Back button
            int xbtnRight = SafeArea.X + SafeArea.Width - 16;
            int xbtnBottom = SafeArea.Y + SafeArea.Height - 32;

            Microsoft.Xna.Framework.Rectangle rectBack = new Microsoft.Xna.Framework.Rectangle();

            // The back prompt is right-aligned: start 16 pixels inside the safe area's right edge,
            // step left by the measured text width, then another 48 pixels for the B icon.
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rectBack);
            xbtnRight -= rectBack.Width;
            Font.Draw(FontStyle.Adventure16, xbtnRight, xbtnBottom, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);

            xbtnRight -= 48;
            Font.Draw(FontStyle.Icons, xbtnRight, xbtnBottom, "B", FontFlags.Left);

            SpriteBatch.End();
            Font.End();
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        /// <summary>
        /// Walks 3 columns by 2 rows with a running index i = y·3 + x. Every cell but the current
        /// pane gets a 299×196 near-opaque black box. For example, pane 4 is x 1, y 1, so the cell
        /// at (427, 324) stays clear. It must run between SpriteBatch.Begin and End.
        /// </summary>
        public void DrawBlackOut()
        {
            int i = 0;
            for (int y = 0; y < 2; ++y)
            {
                for (int x = 0; x < 3; ++x, ++i)
                {
                    // draw text box
                    if (i != m_iCurrentPane)
                    {
                        Microsoft.Xna.Framework.Rectangle rectText = new Microsoft.Xna.Framework.Rectangle();
                        rectText.Width = 299;
                        rectText.Height = 196;
                        rectText.X = kMargin + (rectText.Width * x);
                        rectText.Y = kMargin + (rectText.Height * y);
                        SpriteBatch.Draw(m_texBlack, rectText, null, new Microsoft.Xna.Framework.Color(0, 0, 0, 240));
                    }
                }
            }
        }
    }
#endregion //HowToScreen
}
