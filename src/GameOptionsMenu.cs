/*
 * Shows an in-game options overlay on a parent screen. It pauses the game while open, lets the
 * player move over four rows, and changes SFX and music volume in steps of 0.1. It can also open
 * the gameplay options as a nested overlay, or save settings and close. Render draws the rows, the
 * volume bars and two pulsing rock icons beside the selected row. While a nested overlay is
 * active, both input and the menu drawing are skipped.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class GameOptionsMenu : Screen
    {
        /// <summary>
        /// Screen that hosts this menu as its overlay; the menu closes by clearing that overlay.
        /// </summary>
        private Screen m_Parent;

        Texture2D m_texRock = null;

        /// <summary>
        /// Pulse phase in radians, kept in 0..2*pi by Update.
        /// </summary>
        float m_fParam = 0;
        /// <summary>
        /// Selected row, 0 to 3: SFX volume, music volume, gameplay, back. Row n shows s_strMenu[n
        /// + 1].
        /// </summary>
        int m_iChoice = 0;

        /// <summary>
        /// Index 0 is the title; indexes 1 to 4 are the selectable rows.
        /// </summary>
        string[] s_strMenu = new string[]
            {
                CaveInGame.StringTable[(int)GameStrings.options],
                CaveInGame.StringTable[(int)GameStrings.sfxvolume],
                CaveInGame.StringTable[(int)GameStrings.musicvolume],
                CaveInGame.StringTable[(int)GameStrings.gameplay],
                CaveInGame.StringTable[(int)GameStrings.back],
            };
        /// <summary>
        /// Building the menu attaches it to the parent and pauses the game at once.
        /// </summary>
        public GameOptionsMenu(Game game, Screen parent) : base(game)
        {
            m_Parent = parent;
            m_Parent.SetOverlay(this);

            CaveInGame.GameData.Paused = true;
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");

            base.OnEnterScreen(prevScreen);
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // While the gameplay options overlay is open, this menu reads no input and its pulse
            // phase does not advance.
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            float elapsedSeconds = (float)elapsedTime.TotalSeconds;

            // Start closes the menu and unpauses, but the rest of this frame's input handling
            // still runs.
            if (MenuStartPressed())
            {
                m_Parent.SetOverlay(null);
                CaveInGame.GameData.Paused = false;
            }

            // Right and left change volume only on rows 0 and 1; Math.Min and Math.Max keep it in
            // 0..1, so 0.95 + 0.1 stops at exactly 1.0.
            if (MenuRightPressed())
            {
                float f = 0;

                switch (m_iChoice)
                {
                    case 0:
                        {
                            f = Sound.SFXVolume;

                            Sound.SFXVolume = Math.Min(1.0f, f + 0.1f);

                            break;
                        }
                    case 1:
                        {
                            f = Sound.MusicVolume;

                            Sound.MusicVolume = Math.Min(1.0f, f + 0.1f);

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else if (MenuLeftPressed())
            {
                float f = 0;
                
                switch (m_iChoice)
                {
                    case 0:
                        {
                            f = Sound.SFXVolume;

                            Sound.SFXVolume = Math.Max(0.0f, f - 0.1f);

                            break;
                        }
                    case 1:
                        {
                            f = Sound.MusicVolume;

                            Sound.MusicVolume = Math.Max(0.0f, f - 0.1f);

                            break;
                        }
                    default:
                        {
                            break;
                        }
                }
            }
            else if (MenuDownPressed())
            {
                // The check keeps the select sound from playing when the cursor is already on the
                // last row.
                if (m_iChoice < 3)
                {
                    PlaySound_SelectChange();
                    m_iChoice = Math.Min(3, m_iChoice + 1);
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
                switch (m_iChoice)
                {
                    case 0:
                    // Volume rows change only with left and right, so select does nothing on them.
                    case 1:
                    {
                        break;
                    }

                    case 2:
                    {
                        // The new screen registers itself as this menu's overlay, which makes
                        // Update defer to it.
                        overlay = new GameplayOptionsScreen(GameInstance, this);
                        break;
                    }

                    case 3:
                    {
                        (GameInstance as CaveInGame).SaveSettings();
                        // Unlike start, this path leaves GameData.Paused as it is.
                        m_Parent.SetOverlay(null);
                        break;
                    }

                    default:
                    {
                        break;
                    }
                }
            }
            else if (MenuBackPressed())
            {
                // Back closes the menu without calling SaveSettings and without touching Paused.
                m_Parent.SetOverlay(null);
            }

            // Adds one full cycle per second; the loop subtracts 2*pi until the phase is back in
            // range.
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

            gd.RenderState.DepthBufferWriteEnable = false;
            gd.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Font.Begin();

            if (overlay == null)
            {
                Font.Draw(FontStyle.CaveDefault, 640, 280, s_strMenu[0], FontFlags.Center);
                Font.Draw(FontStyle.CaveDefaultGrey24, 640, 360, s_strMenu[1], FontFlags.Center);
                Font.Draw(FontStyle.CaveDefaultGrey24, 640, 440, s_strMenu[2], FontFlags.Center);
                Font.Draw(FontStyle.CaveDefaultGrey24, 640, 520, s_strMenu[3], FontFlags.Center);
                Font.Draw(FontStyle.CaveDefaultGrey24, 640, 600, s_strMenu[4], FontFlags.Center);

                // The volume bars sit between the rows, at y 400 and 480.
                Font.Draw(FontStyle.Icons, 640, 400, GetVolumeString(Sound.SFXVolume), FontFlags.Center);
                Font.Draw(FontStyle.Icons, 640, 480, GetVolumeString(Sound.MusicVolume), FontFlags.Center);

                Rectangle optionTextRect = new Rectangle();
                Font.CalcTextRect(FontStyle.CaveDefaultGrey24, s_strMenu[m_iChoice + 1], ref optionTextRect);

                // Cosine times 8 plus 36 gives a size that pulses between 28 and 44 pixels.
                int rockSize = (int)((Math.Cos(m_fParam) * 8) + 36);
                int halfSize = rockSize / 2;

                int row = m_iChoice;

                // Rows start at y 360 and are 80 apart, matching the Draw calls above. For row 1
                // the rock is vertically centered on the text at 440.
                Rectangle leftRock = new Rectangle(640 - (optionTextRect.Width / 2) - 15 - rockSize,
                    360 + (80 * row) + (optionTextRect.Height / 2) - (halfSize), rockSize, rockSize);

                Rectangle rightRock = new Rectangle(640 + (optionTextRect.Width / 2) + 15,
                    360 + (80 * row) + (optionTextRect.Height / 2) - (halfSize), rockSize, rockSize);

                SpriteBatch.Draw(m_texRock, leftRock, Color.White);
                SpriteBatch.Draw(m_texRock, rightRock, Color.White);
            }

            SpriteBatch.End();

            Font.End();

            base.Render();
        }

        /// <summary>
        /// Turns a 0..1 volume into a ten-cell bar with one dash per full 0.1. For example, 0.65
        /// gives six dashes. Only exactly 1.0 gives all ten dashes.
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
