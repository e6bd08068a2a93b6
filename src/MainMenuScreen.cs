/*
 * Shows the main menu as four centred text entries over the title screen. Two rock icons bob on
 * either side of the highlighted entry, and button hints sit in the lower-right safe area. Update
 * moves the highlight with up and down and ignores input while left or right is held. On select it
 * returns the screen for the chosen entry, swapping in a purchase screen for entries 1 and 3 in
 * trial mode; back returns the title screen. A phase advanced every update drives the icon size in
 * Render. While an overlay is present, both methods defer to the base class.
 */
#region Using Statements
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;
#endregion


namespace CaveIn
{
    /// <summary>
    /// The main menu screen.
    /// </summary>
    public class MainMenuScreen : TitleScreen
    {
        /// <summary>
        /// Y of the first entry; each further entry sits fMenuSpacing lower, so entry 2 is at 420 +
        /// 80 = 500.
        /// </summary>
        const int fMenuStartY = 420;
        const int fMenuSpacing = 40;
        /// <summary>
        /// Must equal the length of s_strMenu, since it bounds both the highlight index and the
        /// draw loop.
        /// </summary>
        const int iMenuItems = 4;

        /// <summary>
        /// Order matches the switch cases in Update: index 0 leads to single player, 1 to
        /// multiplayer, 2 to help, 3 to the editor.
        /// </summary>
        string[] s_strMenu = new string[] {CaveInGame.StringTable[146],
                                           CaveInGame.StringTable[147],
                                           CaveInGame.StringTable[74],
                                           CaveInGame.StringTable[97]};

        Texture2D m_texCrumble;
        Texture2D m_texRock;
        /// <summary>
        /// Highlighted entry, kept in 0..iMenuItems-1 by the navigation clamps.
        /// </summary>
        int m_iChoice;
        /// <summary>
        /// Phase in radians for the icon oscillation.
        /// </summary>
        float m_fParam=0.0f;

        public MainMenuScreen(Game game) : base(game) 
        {
            SetMuted(true);
        }
        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texCrumble = CaveInTextureSet.LoadTexture("Sprites\\Crumble");
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");
            base.OnEnterScreen(prevScreen);
        }
        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Ignore updates when overlay on top
            if (overlay != null)
                return base.Update(time, elapsedTime);

            float fElapsedTime = (float)elapsedTime.TotalSeconds;
            int iNewChoice = m_iChoice;

            // Advances one full turn per second and wraps back below 2π.
            m_fParam += (float)(Math.PI * 2) * fElapsedTime;
            while (m_fParam > (float)(Math.PI * 2))
                m_fParam -= (float)(Math.PI * 2);

            // Up, down, select and back are all ignored while left or right is held.
            if (!MenuRightPressed() && !MenuLeftPressed())
            {
                // nav down?
                if (MenuDownPressed())
                {
                    // Clamped, not wrapped: down on the last entry stays there.
                    iNewChoice = Math.Min(iMenuItems - 1, m_iChoice + 1);
                }
                else if (MenuUpPressed())
                {
                    iNewChoice = Math.Max(0, m_iChoice - 1);
                }
                else if (MenuSelectPressed())
                {
                    PlaySound_Accept();

                    // Uses the stored choice, which is current because selection is only read in a
                    // frame without up or down.
                    switch (m_iChoice)
                    {
                        case 0:
                        {
                            return new SPMenuScreen(GameInstance);
                        }

                        case 1:
                        {
                            // Trial mode sends entries 1 and 3 to the purchase screen instead.
                            if (Guide.IsTrialMode)
                            {
                                return new BuyMeScreen(GameInstance);
                            }
                            else
                            {
                                return new MPMenuScreen(GameInstance);
                            }
                        }

                        case 2:
                        {
                            return new HelpOptionsScreen(GameInstance);
                        }

                        case 3:
                        {
                            if (Guide.IsTrialMode)
                            {
                                return new BuyMeScreen(GameInstance);
                            }
                            else
                            {
                                return new PlayerStorageScreen(GameInstance, new EditorScreen(GameInstance));
                            }
                        }
                    }

                }
                else if (MenuBackPressed())
                {
                    PlaySound_Back();

                    return new TitleScreen(GameInstance);
                }
            }


            // The change sound plays only when the highlight actually moved, so down on the last
            // entry is silent.
            if (m_iChoice != iNewChoice)
            {
                PlaySound_SelectChange();

                m_iChoice = iNewChoice;
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphicsService = GameInstance.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            GraphicsDevice device = graphicsService.GraphicsDevice;


            // Base rendering comes first so the menu is drawn over it.
            base.Render();

            // Ignore updates when overlay on top
            if (overlay != null)
                return; // we call this inside so the screen above us renders

            Font.Begin();
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);


            // Depth writes are off so the 2D text and sprites leave the depth buffer unchanged.
            device.RenderState.DepthBufferWriteEnable = false;


            for (int i = 0; i < iMenuItems; i++)
            {
                // Quick Fix for Multiplayer
                if (Guide.IsTrialMode)
                {
                    // In trial mode, entries 1 and 3 are drawn dark grey, matching the entries
                    // Update redirects to the purchase screen.
                    if (i == 1 || i == 3)
                    {
                        Font.Draw(FontStyle.CaveDefaultGrey24, CaveInGame.FixedDrawingWidth / 2,
                                  fMenuStartY + fMenuSpacing * i, s_strMenu[i], new Vector4(0.25f, 0.25f, 0.25f, 1.0f), FontFlags.Center);
                    }
                    else
                    {
                        Font.Draw(FontStyle.CaveDefaultGrey24, CaveInGame.FixedDrawingWidth / 2,
                                  fMenuStartY + fMenuSpacing * i, s_strMenu[i], FontFlags.Center);
                    }
                }
                else
                {
                    Font.Draw(FontStyle.CaveDefaultGrey24, CaveInGame.FixedDrawingWidth / 2,
                              fMenuStartY + fMenuSpacing * i, s_strMenu[i], FontFlags.Center);
                }
                
            }
            
            // get text rect
            Rectangle rcText = new Rectangle();
            // Measures the highlighted entry so the icons can be placed just outside its text.
            Font.CalcTextRect(FontStyle.CaveDefaultGrey24, s_strMenu[m_iChoice], ref rcText);

            // render icons outside text box with sine effect
            int iRockBounce = (int)((Math.Cos(m_fParam) * 8) + 36); // scale oscillate
            // Icon size swings between 28 and 44 pixels as the cosine runs from -1 to 1; half the
            // size centres each icon vertically on the entry's line.
            int iHalfRockBounce = iRockBounce / 2;

            // The left icon ends 15 pixels before the text's left edge; with 100-pixel text and
            // size 36, it starts 50 + 15 + 36 = 101 pixels left of centre.
            Rectangle rcLRock = new Rectangle((CaveInGame.FixedDrawingWidth / 2) - (rcText.Width / 2) - 15 - iRockBounce,
                                              fMenuStartY + (fMenuSpacing * m_iChoice) + (rcText.Height / 2) - iHalfRockBounce,
                                              iRockBounce, iRockBounce);
            
            // The right icon starts 15 pixels past the text's right edge and grows rightward.
            Rectangle rcRRock = new Rectangle((CaveInGame.FixedDrawingWidth / 2) + (rcText.Width / 2) + 15,
                                              fMenuStartY + (fMenuSpacing * m_iChoice) + (rcText.Height / 2) - iHalfRockBounce,
                                              iRockBounce, iRockBounce);

            SpriteBatch.Draw(m_texRock, rcLRock, Color.White);
            SpriteBatch.Draw(m_texRock, rcRRock, Color.White);

            // render button help on right edge (A to select, B to go back)

            int iMenuX = (SafeArea.X + SafeArea.Width) - 16;
            // Hints are laid out right to left from 16 pixels inside the safe area's right edge.
            // Each step moves left by a label's measured width or a fixed 48.
            int iMenuY = (SafeArea.Y + SafeArea.Height) - 32;

            // keep track of dims for text (offset 16)
            Rectangle rect = new Rectangle();
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rect);
            // The back label's width is measured first so the label ends at the starting edge.
            iMenuX -= (rect.Width);
            Font.Draw(FontStyle.Adventure16, iMenuX, iMenuY, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);

            // keep track of more stuff for the icon (offset 48)
            iMenuX -= 48;
            Font.Draw(FontStyle.Icons, iMenuX, iMenuY, "B", FontFlags.Left);
            
            iMenuX -= 48;
            // The same rect is reused; CalcTextRect refills it with the OK label's size.
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_OK], ref rect);
            iMenuX -= (rect.Width);
            Font.Draw(FontStyle.Adventure16, iMenuX, iMenuY, CaveInGame.StringTable[StringTable.MENU_OK], FontFlags.Left);

            iMenuX -= 48;
            Font.Draw(FontStyle.Icons, iMenuX, iMenuY, "A", FontFlags.Left);

            // Batches end in the reverse order they began.
            SpriteBatch.End();
            Font.End();
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
    }
}
