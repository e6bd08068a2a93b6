/*
 * An options menu that pauses the game as soon as it is constructed. Update reads menu input once
 * per frame. Left and right change the sound-effects or music volume in 0.1 steps, clamped to 0 to
 * 1, and copy the value into Settings. Up and down move the selection between 0 and kMaxChoice.
 * Select opens the language or gameplay screen, and back saves settings and returns to
 * HelpOptionsScreen. Render draws the title, the menu rows, pulsing rock icons beside the selected
 * row, a volume bar under each volume row, and the back prompt. m_fParam carries the pulse phase
 * from Update to Render.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CaveIn
{
    public class GameOptionsScreen : FrontEndScreen
    {
        private Texture2D m_texRock = null;
        private Texture2D m_texBkg2 = null;
        /// <summary>
        /// Index 0 is the title. Row i is drawn from index i + 1, so row 0 is sound effects.
        /// </summary>
        private string[] s_strMenu = 
        { 
            CaveInGame.StringTable[7],
            CaveInGame.StringTable[25], // SOUND EFFECTS
            CaveInGame.StringTable[26], // MUSIC
            CaveInGame.StringTable[51], // LANGUAGE
            CaveInGame.StringTable[87], // GAMEPLAY
            CaveInGame.StringTable[63],	// GRAPHICS
            CaveInGame.StringTable[12],
            CaveInGame.StringTable[28],
            CaveInGame.StringTable[18],
            CaveInGame.StringTable[19],
        };
        /// <summary>
        /// The first three rows step 90 pixels each, and the fourth steps only 60. The offsets go
        /// 90, 180, 270, 330.
        /// </summary>
        private const int k_MenuSpacingY = 90;
        private const int k_MenuSpacingY2 = 60;
        /// <summary>
        /// The last selectable row index. Render draws rows 0 through this value.
        /// </summary>
        private int kMaxChoice = 3;
        /// <summary>
        /// Pulse phase in radians, kept between 0 and 2π.
        /// </summary>
        private float m_fParam = 0;
        private int m_iChoice = 0;

        public GameOptionsScreen(Game game) : base(game) 
        { 
            // The game is paused from construction, before the screen is entered.
            CaveInGame.GameData.Paused = true;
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
            // While an overlay is up, the menu takes no input and its animation is not advanced.
            if (overlay != null)
                return base.Update(time, elapsedTime);
            
            float fElapsed = (float)elapsedTime.TotalSeconds;

            // The menu logic 
            if (MenuRightPressed())
            {
                // For example, an SFX volume of 0.95 plus 0.1 gives 1.05, which is clamped to 1.0.
                float fTemp = 0.0f;
                switch (m_iChoice)
                {
                case 0: // SFX
                    fTemp = Sound.SFXVolume;
                    Sound.SFXVolume = Math.Min(1.0f, fTemp + 0.1f);
                    CaveInGame.Settings.SFXVolume = Sound.SFXVolume;
                    PlaySound_SelectChange();
                    break;
                case 1: // MUSIC
                    fTemp = Sound.MusicVolume;
                    Sound.MusicVolume = Math.Min(1.0f, fTemp + 0.1f); 
                    CaveInGame.Settings.MusicVolume = Sound.MusicVolume;
                    PlaySound_SelectChange();
                    break;
                }
            }
            else if (MenuLeftPressed())
            {
                float fTemp = 0.0f;
                switch (m_iChoice)
                {
                case 0: // SFX
                    fTemp = Sound.SFXVolume;
                    Sound.SFXVolume = Math.Max(0.0f, fTemp - 0.1f);
                    CaveInGame.Settings.SFXVolume = Sound.SFXVolume;
                    PlaySound_SelectChange();
                    break;
                case 1: // MUSIC
                    fTemp = Sound.MusicVolume;
                    Sound.MusicVolume = Math.Max(0.0f, fTemp - 0.1f); 
                    CaveInGame.Settings.MusicVolume = Sound.MusicVolume;
                    PlaySound_SelectChange();
                    break;
                }
            }
            else if (MenuDownPressed())
            {
                // The guard stops the change sound from playing when the selection is already at
                // the last row.
                if (m_iChoice < kMaxChoice)
                {
                    PlaySound_SelectChange();
                    m_iChoice = Math.Min(kMaxChoice, m_iChoice + 1);
                }
            }
            else if (MenuUpPressed())
            {
                // Likewise, no sound plays at the top row.
                if (m_iChoice > 0)
                {
                    PlaySound_SelectChange();
                    m_iChoice = Math.Max(0, m_iChoice - 1);
                }
            }
            else if (MenuSelectPressed())
            {
                PlaySound_Accept();
                switch (m_iChoice)
                {
                // Select on a volume row does nothing; those rows change only with left and right.
                case 0:
                case 1:
                    break;
                case 2:
                    return new LocaleScreen(GameInstance, false);
                case 3:
                    return new GameplayOptionsScreen(GameInstance);
                case 4:
                    return new GraphicsOptionsScreen(GameInstance);
                case 5:
                    return new ControlSelectScreen(GameInstance);
                }
            }
            else if (MenuBackPressed())
            {
                // Settings are written to storage only here, on back. Before that, volume changes
                // exist only in memory.
                PlaySound_Back();
                ((CaveInGame)GameInstance).SaveSettings();
                return new HelpOptionsScreen(GameInstance);
            }
            
            // Update Animation
            m_fParam += MathHelper.Pi*2.0f * fElapsed;
            while (m_fParam > MathHelper.Pi*2.0f)
                m_fParam -= MathHelper.Pi*2.0f;
            
            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphics.GraphicsDevice;
                        
            base.Render();
            
            // Depth writes are turned off so the 2D layer does not write to the depth buffer.
            device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Font.Begin();
            // The background is stretched over a fixed 1440 by 720 area.
            Rectangle rc = new Rectangle(0, 0, 1440, 720);
            SpriteBatch.Draw(m_texBkg2, rc, Color.White);

            Font.Draw(FontStyle.CaveDefault, 640, SafeArea.Y + 50, s_strMenu[0], FontFlags.Center);
            if (overlay == null)
            {
                int iYOffset = 0;
                for (int i = 0; i <= kMaxChoice; ++i)
                {
                    // The offset grows before each row is drawn, so row 0 already sits 90 pixels
                    // below the title.
                    iYOffset += i < 3 ? k_MenuSpacingY : k_MenuSpacingY2;
                    Font.Draw(FontStyle.CaveDefaultGrey24, 640, SafeArea.Y+50+iYOffset, s_strMenu[i + 1], FontFlags.Center);
                    if (i == m_iChoice)
                    {
                        Rectangle rcText = new Rectangle();
                        Font.CalcTextRect(FontStyle.CaveDefaultGrey24, s_strMenu[m_iChoice + 1], ref rcText);

                        // Cosine ±1 times 8 plus 36 gives an icon size of 28 to 44 pixels.
                        // Subtracting half of it centres each icon on the text's vertical middle.
                        int iPulse = (int)(Math.Cos(m_fParam) * 8.0f + 36.0f);
                        int iHalf = iPulse/2;
                        // The left icon ends 15 pixels left of the text, and the right one starts
                        // 15 pixels past its right edge.
                        Rectangle rcLeft = new Rectangle(640-(rcText.Width/2)-15-iPulse, 
                            SafeArea.Y+50+iYOffset + (rcText.Height/2) - iHalf, iPulse, iPulse);
                        Rectangle rcRight = new Rectangle(640+(rcText.Width/2)+15, 
                            SafeArea.Y+50+iYOffset + (rcText.Height/2) - iHalf, iPulse, iPulse);
                        SpriteBatch.Draw(m_texRock, rcLeft, Color.White);
                        SpriteBatch.Draw(m_texRock, rcRight, Color.White);
                    }
                }
                // The bars sit 40 pixels below the sound-effects row (offset 90) and the music row
                // (offset 180).
                Font.Draw(FontStyle.Icons, 640, SafeArea.Y + 50 + 40 + k_MenuSpacingY, GetVolumeString(Sound.SFXVolume), FontFlags.Center);
                Font.Draw(FontStyle.Icons, 640, SafeArea.Y + 50 + 40 + 180, GetVolumeString(Sound.MusicVolume), FontFlags.Center);
            }
        
            // Built right to left: the back text is right-aligned 16 pixels inside the safe area,
            // and the "B" icon glyph sits 48 pixels left of the text.
            int iXPos = (SafeArea.X + SafeArea.Width) - 16;
            int iYPos = (SafeArea.Y + SafeArea.Height) - 32;
            Rectangle rcTemp = new Rectangle();
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rcTemp);
            iXPos -= rcTemp.Width;
            Font.Draw(FontStyle.Adventure16, iXPos, iYPos, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
            iXPos -= 48;
            Font.Draw(FontStyle.Icons, iXPos, iYPos, "B", FontFlags.Left);
        
            SpriteBatch.End();
            Font.End();
        }
        /// <summary>
        /// Maps a volume to a ten-cell bar, one dash per full 0.1 and rounding down. For example,
        /// 0.55 gives five dashes and five spaces. Only exactly 1.0 fills every cell.
        /// </summary>
        internal string GetVolumeString(float f)
        {
            if (f == 1.0f)
                return "{----------}";
            else if (f >= 0.9f)
                return "{--------- }";
            else if (f >= 0.8f)
                return "{--------  }";
            else if (f >= 0.7f)
                return "{-------   }";
            else if (f >= 0.6f)
                return "{------    }";
            else if (f >= 0.5f)
                return "{-----     }";
            else if (f >= 0.4f)
                return "{----      }";
            else if (f >= 0.3f)
                return "{---       }";
            else if (f >= 0.2f)
                return "{--        }";
            else if (f >= 0.1f)
                return "{-         }";
            return "{          }";
        }
    }
}
