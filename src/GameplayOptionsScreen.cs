/*
 * Edits gameplay settings in one of two modes. As a standalone front-end screen it draws a full
 * background, and back returns a new GameOptionsScreen. Built with a parent, it attaches itself as
 * the parent's overlay, and back clears that overlay. Left and right switch the edited values
 * between on (1) and off (0). Back plays a sound, writes the x-axis inversion into the settings
 * and saves them. Render lists rows 0..kMaxChoice, with a pulsing rock on each side of the
 * selected row, and draws a back prompt in the bottom-right of the safe area.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class GameplayOptionsScreen : FrontEndScreen
    {
        /// <summary>
        /// Vertical pixel gap between the title and each row below it.
        /// </summary>
        private const int k_MenuSpacingY = 70;
        
        /// <summary>
        /// Index of the last selectable row. At 0 only the x-axis row is shown and reachable, so
        /// the shadows cases are not reached.
        /// </summary>
        private const int kMaxChoice = 0;

        private Screen m_Parent;

        Texture2D m_texBkg2;
        Texture2D m_texRock = null;

        float m_fParam = 0;
        int m_iChoice = 0;
        /// <summary>
        /// True when shown as an overlay of a parent screen rather than as a standalone screen.
        /// </summary>
        bool m_bMenuMode;

        /// <summary>
        /// Working copies of the settings as 1 (on) or 0 (off), read from CaveInGame.Settings when
        /// the screen is built.
        /// </summary>
        int m_iShadows;
        int m_iXInverted;

        /// <summary>
        /// Index 0 is the title, then the x-axis label, the on and off words, and save and cancel.
        /// </summary>
        string[] s_strMenu = new string[]
            {
                CaveInGame.StringTable[(int)GameStrings.gameplay],
                CaveInGame.StringTable[(int)GameStrings.x_axis_reverse_strings],
                CaveInGame.StringTable[(int)GameStrings.on_strings],
                CaveInGame.StringTable[(int)GameStrings.off_strings],
                CaveInGame.StringTable[(int)GameStrings.save_strings],
                CaveInGame.StringTable[(int)GameStrings.cancel_strings]
            };
        
        public GameplayOptionsScreen(Game game) : base(game)
        {
            m_iShadows = CaveInGame.Settings.ShadowsEnabled ? 1 : 0;
            m_iXInverted = CaveInGame.Settings.RockthrowerXAxisInverted ? 1 : 0;
        }

        public GameplayOptionsScreen(Game game, Screen parent)
            : base(game)
        {
            // Menu mode changes how OnEnterScreen, Render and back behave.
            m_bMenuMode = true;

            m_iShadows = CaveInGame.Settings.ShadowsEnabled ? 1 : 0;
            m_iXInverted = CaveInGame.Settings.RockthrowerXAxisInverted ? 1 : 0;

            m_Parent = parent;
            m_Parent.SetOverlay(this);
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg2 = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Bkg_Miners_Color");

            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");

            // In menu mode the base entry step is skipped, and the parent screen stays in charge.
            if (!m_bMenuMode)
            {
                base.OnEnterScreen(prevScreen);
            }
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            float elapsedSeconds = (float)elapsedTime.TotalSeconds;

            // Right sets the value to off (0) and left sets it to on (1). A sound plays only when
            // the value actually changes.
            if (MenuRightPressed())
            {
                switch (m_iChoice)
                {
                    case 0:
                        if (m_iXInverted != 0)
                        {
                            PlaySound_SelectChange();
                            m_iXInverted = 0;
                        }
                        break;

                    case 1:
                        if (m_iShadows != 0)
                        {
                            PlaySound_SelectChange();
                            m_iShadows = 0;
                        }
                        break;

                    default:
                        break;
                }
            }
            else if (MenuLeftPressed())
            {
                switch (m_iChoice)
                {
                    case 0:
                        if (m_iXInverted != 1)
                        {
                            PlaySound_SelectChange();
                            m_iXInverted = 1;
                        }
                        break;

                    case 1:
                        if (m_iShadows != 1)
                        {
                            PlaySound_SelectChange();
                            m_iShadows = 1;
                        }
                        break;

                    default:
                        break;
                }
            }
            else if (MenuDownPressed())
            {
                // With kMaxChoice at 0, up and down never move the cursor.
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
            }
            else if (MenuBackPressed())
            {
                PlaySound_Back();
                //save settings
                CaveInGame.Settings.RockthrowerXAxisInverted = (m_iXInverted == 1 ? 1 : 0) != 0;
                (GameInstance as CaveInGame).SaveSettings();
                if (!m_bMenuMode)
                {
                    // The standalone screen leaves by returning the next screen, while the overlay
                    // only detaches from its parent.
                    return new GameOptionsScreen(GameInstance);
                }
                else
                {
                    m_Parent.SetOverlay(null);
                }
            }

            m_fParam += MathHelper.TwoPi * elapsedSeconds;

            while (m_fParam > MathHelper.TwoPi)
            {
                m_fParam -= MathHelper.TwoPi;
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService IGDS = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice gd = IGDS.GraphicsDevice;

            // The standalone mode draws the base screen and a full background image; the overlay
            // draws on top of its parent's frame.
            if (!m_bMenuMode)
            {
                base.Render();

                gd.RenderState.DepthBufferWriteEnable = false;
                gd.RenderState.AlphaBlendEnable = false;

                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                Font.Begin();

                Rectangle fullScreen = new Rectangle(0, 0, 1440, 720);
                SpriteBatch.Draw(m_texBkg2, fullScreen, Color.White);
            }
            else
            {
                if (m_texRock == null)
                {
                    m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");
                }

                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                Font.Begin();
            }

            // The title sits 200 pixels below the top of the safe area, and rows follow every
            // k_MenuSpacingY, so row 0 is at titleY + 70.
            int titleY = SafeArea.Y + 200;

            Font.Draw(FontStyle.CaveDefault, 640, titleY, s_strMenu[0], FontFlags.Center);

            if (overlay == null)
            {
                int rowY = 0;
                for (int i = 0; i <= kMaxChoice; ++i)
                {
                    // Each row reads "label : value", using s_strMenu[2] for on and s_strMenu[3]
                    // for off.
                    string str = s_strMenu[i + 1] + " : ";
                    switch (i)
                    {
                        case 0:
                            str += m_iXInverted == 1 ? s_strMenu[2] : s_strMenu[3];
                            break;
                        case 1:
                            str += m_iShadows == 1 ? s_strMenu[2] : s_strMenu[3];
                            break;
                    }
                    rowY += k_MenuSpacingY;
                    Font.Draw(FontStyle.CaveDefaultGrey24, 640, titleY+rowY, str, FontFlags.Center);

                    if (i == m_iChoice)
                    {
                        Rectangle optionTextRect = new Rectangle();
                        Font.CalcTextRect(FontStyle.CaveDefaultGrey24, str, ref optionTextRect);

                        // Same pulse as the other options menu: 28 to 44 pixels, driven by
                        // m_fParam.
                        int rockSize = (int)((Math.Cos(m_fParam) * 8) + 36);
                        int halfSize = rockSize / 2;

                        Rectangle leftRock = new Rectangle(640 - (optionTextRect.Width / 2) - 15 - rockSize,
                            titleY + rowY + (optionTextRect.Height / 2) - (halfSize), rockSize, rockSize);

                        Rectangle rightRock = new Rectangle(640 + (optionTextRect.Width / 2) + 15,
                            titleY + rowY + (optionTextRect.Height / 2) - (halfSize), rockSize, rockSize);
                        SpriteBatch.Draw(m_texRock, leftRock, Color.White);
                        SpriteBatch.Draw(m_texRock, rightRock, Color.White);
                    }
                }
            }
            // The back text is right-aligned 16 pixels inside the safe area's right edge, and the
            // B icon sits 48 pixels to the left of the text.
            int x = SafeArea.X + SafeArea.Width - 16;
            int y = SafeArea.Y + SafeArea.Height - 32;
            Rectangle rect = new Rectangle();
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)GameStrings.back_strings], ref rect);
            x -= rect.Width;

            Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[(int)GameStrings.back_strings], FontFlags.Left);
            x -= 48;
            Font.Draw(FontStyle.Icons, x, y, "B", FontFlags.Left);

            SpriteBatch.End();

            Font.End();
        }

        /// <summary>
        /// Same ten-cell bar mapping as in GameOptionsMenu: one dash per full 0.1, and all ten
        /// dashes only at exactly 1.0.
        /// </summary>
        internal string GetVolumeString(float f)
        {
            if (f == 1.0f)
            {
                return "{----------}";
            }
            else if (f >= 0.9f)
            {
                return "{--------- }";
            }
            else if (f >= 0.8f)
            {
                return "{--------  }";
            }
            else if (f >= 0.7f)
            {
                return "{-------   }";
            }
            else if (f >= 0.6f)
            {
                return "{------    }";
            }
            else if (f >= 0.5f)
            {
                return "{-----     }";
            }
            else if (f >= 0.4f)
            {
                return "{----      }";
            }
            else if (f >= 0.3f)
            {
                return "{---       }";
            }
            else if (f >= 0.2f)
            {
                return "{--        }";
            }
            else if (f >= 0.1f)
            {
                return "{-         }";
            }

            return "{          }";
        }
    }
}
