/*
 * Lets the player choose a language from a vertical menu and saves the choice. The constructor
 * clamps the current locale into the menu's range, and Update moves the selection with up and
 * down. On select, Update writes the locale to settings and saves them. Both select and back
 * reload the string table for the stored locale, then return a TitleScreen if the screen was
 * opened forced, or a GameOptionsScreen otherwise. Render draws the title, the entries up to
 * kMaxChoice, two pulsing rock markers beside the selection, and the back and OK prompts.
 */
using System;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    #region LocaleScreen
    /// <summary>
    /// Screen for choosing a locale
    /// </summary>
    public class LocaleScreen : FrontEndScreen
    {
        private Microsoft.Xna.Framework.Graphics.Texture2D m_texRock;
        private Microsoft.Xna.Framework.Graphics.Texture2D m_texBkg2;

        /// <summary>
        /// Vertical distance between menu entries; entry 0 is drawn at y = 360.
        /// </summary>
        private const int k_MenuSpacingY = 50;

        /// <summary>
        /// Filled from the string table at construction. Index 0 is the title, and menu entry i
        /// shows s_strMenu[i + 1].
        /// </summary>
        private string[] s_strMenu = { CaveInGame.StringTable[51],
                                        "ENGLISH",
                                        "ESPAÑOL",
                                        "FRANÇAIS",
                                        "ITALIANO",
                                        "",
                                        CaveInGame.StringTable[28],
                                        CaveInGame.StringTable[18],
                                        CaveInGame.StringTable[19],
                                     };

        private float m_fParam = 0.0f;

        /// <summary>
        /// Highest selectable index. With 1, only the first two language names are drawn and
        /// selectable.
        /// </summary>
        private int kMaxChoice = 1;
        private int m_iChoice = 0;

        /// <summary>
        /// Decides which screen follows once the choice is accepted or cancelled.
        /// </summary>
        private bool m_bForced = false;

        public LocaleScreen(Microsoft.Xna.Framework.Game game, bool bForced)
            : base(game)
        {
            m_bForced = bForced;
            // Keeps the starting selection inside 0..kMaxChoice. For example, a stored locale of 3
            // starts at 1.
            m_iChoice = Math.Max(0, Math.Min(kMaxChoice, (int)CaveInGame.Settings.Locale));
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg2 = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Bkg_Miners_Color");
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");
            base.OnEnterScreen(prevScreen);
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            bool bPop = false;
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }
            float fTime = (float)elapsedTime.TotalSeconds;
            // Up, down, select and back are all ignored in any frame where left or right is also
            // pressed.
            if (!MenuRightPressed() && !MenuLeftPressed())
            {
                if (MenuDownPressed())
                {
                    // The change sound only plays when the selection actually moves.
                    if (m_iChoice < kMaxChoice)
                    {
                        PlaySound_SelectChange();

                        m_iChoice = Math.Min(kMaxChoice, m_iChoice + 1);
                    }
                }
                else if (MenuUpPressed())
                {
                    if (m_iChoice > 0)
                    {
                        PlaySound_SelectChange();

                        m_iChoice = Math.Max(0, m_iChoice - 1);
                    }
                }
                else if (MenuSelectPressed())
                {
                    PlaySound_Accept();

                    // The menu position is cast straight to eLocale, so entry order must match the
                    // enum's values.
                    CaveInGame.Settings.Locale = (StringTable.eLocale)m_iChoice;
                    ((CaveInGame)GameInstance).SaveSettings();

                    bPop = true;
                }
                else if (MenuBackPressed())
                {
                    PlaySound_Back();
                    bPop = true;
                }
            }

            // Advances the marker pulse one full cycle per second, wrapped to at most 2π.
            m_fParam += (float)Math.PI * 2 * fTime;
            while (m_fParam > ((float)Math.PI * 2))
            {
                m_fParam -= ((float)Math.PI * 2);
            }

            if (bPop)
            {
                // The reload runs before the next screen is created, so any strings that screen
                // reads at construction come from the chosen locale. After back, it reloads the
                // locale already stored.
                CaveInGame.StringTable.LoadStrings(CaveInGame.Settings.MediaPath + "Locale\\", CaveInGame.Settings.Locale);

                if (m_bForced)
                {
                    return new TitleScreen(GameInstance);
                }
                else
                {
                    return new GameOptionsScreen(GameInstance);
                }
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

            // Depth writes and alpha blending are switched off on the device before the sprite
            // batch begins.
            graphicsDevice.RenderState.DepthBufferWriteEnable = false;
            graphicsDevice.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteBlendMode.AlphaBlend);
            Font.Begin();

            Font.Draw(FontStyle.CaveDefault, 640, 280, s_strMenu[0], FontFlags.Center);

            // Menu entries and markers are hidden while an overlay is shown; the title and prompts
            // still draw.
            if (overlay == null)
            {
                for (int i = 0; i <= kMaxChoice; ++i)
                {
                    Font.Draw(FontStyle.CaveDefaultGrey24, 640, 360 + k_MenuSpacingY * i, s_strMenu[i + 1], FontFlags.Center);
                }

                Microsoft.Xna.Framework.Rectangle rText = new Microsoft.Xna.Framework.Rectangle();
                Font.CalcTextRect(FontStyle.CaveDefaultGrey24, s_strMenu[m_iChoice + 1], ref rText);

                // Cosine times 8 plus 36 keeps the marker between 28 and 44 pixels: 44 at phase 0,
                // 28 at π. The half size centres it vertically on the text.
                int iSize = (int)(Math.Cos(m_fParam) * 8 + 32 + 4);
                int iSizeHalf = iSize / 2;

                // Markers sit 15 pixels outside each end of the centred text. For example, text
                // 200 wide with size 36 puts rect1 at x 489 and rect2 at x 755.
                Microsoft.Xna.Framework.Rectangle rect1 = new Microsoft.Xna.Framework.Rectangle(640 - (rText.Width / 2) - 15 - iSize, 360 + k_MenuSpacingY * m_iChoice + (rText.Height / 2) - iSizeHalf, iSize, iSize);
                Microsoft.Xna.Framework.Rectangle rect2 = new Microsoft.Xna.Framework.Rectangle(640 + (rText.Width / 2) + 15, 360 + k_MenuSpacingY * m_iChoice + (rText.Height / 2) - iSizeHalf, iSize, iSize);

                SpriteBatch.Draw(m_texRock, rect1, Microsoft.Xna.Framework.Color.White);
                SpriteBatch.Draw(m_texRock, rect2, Microsoft.Xna.Framework.Color.White);
            }

            // back button
            int xbtnRight = SafeArea.X + SafeArea.Width - 16;
            int xbtnBottom = SafeArea.Y + SafeArea.Height - 32;

            // The prompts are laid out right to left, reusing rect for measuring: back label, B
            // icon 48 pixels left, another 48-pixel gap, OK label, then the A icon.
            Microsoft.Xna.Framework.Rectangle rect = new Microsoft.Xna.Framework.Rectangle();
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rect);
            xbtnRight -= rect.Width;
            Font.Draw(FontStyle.Adventure16, xbtnRight, xbtnBottom, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
            xbtnRight -= 48;
            Font.Draw(FontStyle.Icons, xbtnRight, xbtnBottom, "B", FontFlags.Left);

            // accept button
            xbtnRight -= 48;
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_OK], ref rect);
            xbtnRight -= rect.Width;
            Font.Draw(FontStyle.Adventure16, xbtnRight, xbtnBottom, CaveInGame.StringTable[StringTable.MENU_OK], FontFlags.Left);
            xbtnRight -= 48;
            Font.Draw(FontStyle.Icons, xbtnRight, xbtnBottom, "A", FontFlags.Left);

            SpriteBatch.End();
            Font.End();
        }
    }
    #endregion //LocaleScreen
}
