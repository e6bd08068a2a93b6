/*
 * Drives the three-slot save selection screen. OnEnterScreen loads the textures and the three save
 * files, and registers OnDeleteGame for the "DeleteGame" event; OnExitScreen unregisters it.
 * Update moves the highlighted slot and returns the next screen. Selecting an empty slot starts
 * character selection; selecting a used slot loads it and opens the world view or game screen. X
 * on a used slot opens a yes/no overlay named "DeleteGame", and the answer reaches OnDeleteGame,
 * which deletes that slot's file. Render draws a badge and stats per slot, then the button prompts
 * right to left.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using CaveIn;

namespace CaveIn
{
    public class GameSelectScreen : FrontEndScreen
    {
        Texture2D m_texBlack;

        /// <summary>
        /// Indices 0 and 1 are chosen by a save's iPlayerSelected; index 2 is the empty-slot badge.
        /// </summary>
        Texture2D[] m_texBadges = new Texture2D[3];
        Texture2D m_texBadgeSel;
        Texture2D m_texBadgeAward;
        /// <summary>
        /// A null entry marks an empty slot everywhere in this screen, in input handling and
        /// drawing alike.
        /// </summary>
        SaveData[] m_saveData = new SaveData[3];

        const int fMenuStartY = 320;
        const int fMenuSpacing = 40;

        /// <summary>
        /// Selected slot, kept within 0 to 2 by the left/right handling in Update.
        /// </summary>
        int m_iChoice;
        /// <summary>
        /// Seconds since the selection last changed, clamped to 0..1; it fades in the selection
        /// frame and brightens the chosen badge.
        /// </summary>
        float m_fParam;

        /// <summary>
        /// This field initializer reads CaveInGame.StringTable, so the table must be loaded before
        /// the screen is built. Entry 0 is drawn as the title and entry 1 on empty slots; entries 2
        /// to 4 go to the delete confirmation.
        /// </summary>
        string[] s_strMenu = 
        { 
            CaveInGame.StringTable[31],
            CaveInGame.StringTable[32],
            CaveInGame.StringTable[33],
            CaveInGame.StringTable[18],
            CaveInGame.StringTable[19],
        };

        public GameSelectScreen(Game game)
            : base(game)
        {

        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBlack = CaveInTextureSet.LoadTexture("UI\\Black");

            m_texBadges[0] = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Badge_Red");
            m_texBadges[1] = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Badge_Blue");
            m_texBadges[2] = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Badge_X");
            m_texBadgeSel = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Badge_Select");
            m_texBadgeAward = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Badge_Award");

            // The file name index matches the slot index, the same "Game{n}.xml" pattern used
            // later by Update and OnDeleteGame.
            m_saveData[0] = GameData.LoadSaveData("Game0.xml");
            m_saveData[1] = GameData.LoadSaveData("Game1.xml");
            m_saveData[2] = GameData.LoadSaveData("Game2.xml");

            // Pairs with the unregister in OnExitScreen so a screen that has been left no longer
            // receives delete answers.
            CaveInGame.GameData.RegisterEvent("DeleteGame", OnDeleteGame);

            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            CaveInGame.GameData.UnregisterEvent("DeleteGame", OnDeleteGame);

            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // While the yes/no overlay is open, input goes only to the base screen. This freezes
            // m_iChoice on the slot that opened the dialog, which OnDeleteGame relies on.
            if (overlay != null)
              return base.Update(time, elapsedTime);

            float fElapsedTime = (float)elapsedTime.TotalSeconds;

            if (MenuRightPressed())
            {
                int iLast = m_iChoice;

                // Clamped rather than wrapped: pressing right on slot 2 keeps it at 2, so no sound
                // plays and the fade does not restart.
                m_iChoice = Math.Min(2, m_iChoice + 1);

                if (m_iChoice != iLast)
                {
                    PlaySound_SelectChange();
                    m_fParam = 0.0f;
                }
            }
            else if (MenuLeftPressed())
            {
                int iLast = m_iChoice;

                m_iChoice = Math.Max(0, m_iChoice - 1);

                if (m_iChoice != iLast)
                {
                    PlaySound_SelectChange();
                    m_fParam = 0.0f;
                }
            }
            else if (MenuDownPressed() || MenuUpPressed())
            {
            }
            else if (MenuSelectPressed())
            {
                PlaySound_Accept();

                // With no save in the slot, the slot index goes to character selection to create
                // one.
                if (m_saveData[m_iChoice] == null)
                {
                    return new CharacterSelectScreen(GameInstance, m_iChoice);
                }
                else
                {
                    // The slot is prepared first, then its file is loaded. The loaded bExpertMode
                    // picks the next screen.
                    CaveInGame.GameData.NewGame(m_iChoice);
                    CaveInGame.GameData.Load("Game" + String.Format("{0:D}", m_iChoice) + ".xml");

                    if (CaveInGame.GameData.SaveData.bExpertMode)
                    {
                        return new WorldViewScreen(GameInstance);
                    }
                    else
                    {
                        return new GameScreen(GameInstance);
                    }

                }

            }
            else if (MenuBackPressed())
            {
                PlaySound_Back();
                return new MainMenuScreen(GameInstance);
            }
            else if (MenuFunction1Pressed())
            {
                // X deletes an occupied slot after confirmation; on an empty slot in trial mode it
                // opens character selection with the tutorials skipped, and otherwise does nothing.
                if (m_saveData[m_iChoice] != null)
                {
                    SetOverlay(new YesNoMenu(GameInstance,
                                             this,
                                             s_strMenu[2],
                                             s_strMenu[3],
                                             s_strMenu[4],
                                             "DeleteGame"));
                }
                else if (Guide.IsTrialMode)
                {
                    return new CharacterSelectScreen(GameInstance, m_iChoice, true);
                }
            }

            // Branches that return a new screen skip this step. At 60 frames per second the value
            // rises by about 0.0167 per frame and reaches 1 after one second.
            m_fParam =  MathHelper.Clamp(m_fParam + fElapsedTime, 0.0f, 1.0f);

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice g = graphicsService.GraphicsDevice;
            
            base.Render();

            // With an overlay open, only the base screen draws, hiding the slots and prompts.
            if (overlay != null)
                return;

            base.Render();

            Font.Begin();

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            g.RenderState.DepthBufferWriteEnable = false;

            Rectangle r = new Rectangle();

            r.X = 0;
            r.Y = 0;
            r.Width = CaveInGame.FixedDrawingWidth;
            r.Height = CaveInGame.FixedDrawingHeight;

            Font.Draw(FontStyle.CaveDefault, 640, SafeArea.Y, s_strMenu[0], FontFlags.Center);

            int i;
            Rectangle r2;
            for (i = 0; i < 3; ++i)
            {
                r2 = new Rectangle();

                // Slots step 345 pixels from the safe area's left edge and are 330 wide, leaving a
                // 15-pixel gap.
                r2.X = SafeArea.X + 345*i;
                r2.Y = 75;

                r2.Width = 330;
                r2.Height = 680;

                // m_fParam 0 gives 172, 0.5 gives 213 after truncation, and 1 gives 255. Badges
                // that are not selected are overridden to 64 grey below.
                byte byGamma = (byte)(172.0f + 83.0f * m_fParam);
                Color clrGamma = new Color(byGamma, byGamma, byGamma);

                if (i == m_iChoice)
                {
                    Rectangle r3 = new Rectangle();

                    // The frame extends 30 pixels on each side. It starts fMenuSpacing (40) above
                    // the badge and is 60 taller, so it reaches 20 below. Its alpha is m_fParam.
                    r3.X = r2.X - 30;
                    r3.Y = r2.Y - fMenuSpacing;

                    r3.Width = r2.Width + 60;
                    r3.Height = r2.Height + 60;

                    SpriteBatch.Draw(m_texBadgeSel, r3, null, new Color(new Vector4(1.0f, 1.0f, 1.0f, m_fParam)));
                }
                else
                {
                    clrGamma = new Color(64, 64, 64);
                }

                if (m_saveData[i] == null)
                {
                    SpriteBatch.Draw(m_texBadges[2], r2, null, clrGamma);
                    Font.DrawWrap(FontStyle.Adventure32, r2.X + r2.Width / 2, 515, r2.Width, 100,
                                 s_strMenu[1], Color.White.ToVector4(), FontFlags.Center);
                }
                else
                {
                    int iLevel = m_saveData[i].saveLevel;
                    int iPlanet = 0;
                    int iZone = 0;

                    // Converts the level to planet-zone with ten zones per planet. Level 1 gives
                    // 1-1, 23 gives 3-3, and 10 gives 2 and 0, corrected to 1-10. Level 0 shows a
                    // separate string instead.
                    if (iLevel > 0)
                    {
                        iPlanet = iLevel / 10 + 1;
                        iZone = iLevel % 10;
                        if (iZone == 0)
                        {
                            iPlanet--;
                            iZone = 10;
                        }
                    }

                    // iPlayerSelected indexes m_texBadges directly, so it must be within the
                    // array's three entries.
                    SpriteBatch.Draw(m_texBadges[m_saveData[i].iPlayerSelected], r2, null, clrGamma);

                    if (m_saveData[i].bExpertMode)
                    {
                        SpriteBatch.Draw(m_texBadgeAward, r2, null, clrGamma);
                    }

                    // The slot number is shown 1-based.
                    Font.Draw(FontStyle.Adventure16, r2.X + r2.Width / 2, 475, CaveInGame.StringTable[35] + String.Format(" {0:D1}", i + 1), FontFlags.Center);

                    if (iLevel != 0)
                    {
                        Font.Draw(FontStyle.Adventure16, r2.X + r2.Width / 2, 505, CaveInGame.StringTable[36] + String.Format(" {0:D2}-{1:D2}", iPlanet, iZone), FontFlags.Center);
                    }
                    else
                    {
                        Font.Draw(FontStyle.Adventure16, r2.X + r2.Width / 2, 505, CaveInGame.StringTable[37], FontFlags.Center);
                    }

                    Font.Draw(FontStyle.Adventure16, r2.X + r2.Width / 2, 535, CaveInGame.StringTable[38] + String.Format(" {0:D}", m_saveData[i].iScore), FontFlags.Center);
                    Font.Draw(FontStyle.Adventure16, r2.X + r2.Width / 2, 565, CaveInGame.StringTable[39] + String.Format(" {0:D}", m_saveData[i].iNumRescued), FontFlags.Center);
                }
            }
           
            // Reuses r as a 120-pixel black band across the bottom of the fixed drawing area.
            r.Y = CaveInGame.FixedDrawingHeight - 120;
            r.Height = 120;

            SpriteBatch.Draw(m_texBlack, r, null, Color.White);
           
            // Prompts are placed right to left, starting 16 pixels inside the safe area's right
            // edge. Each label is measured and x moves left by its width before drawing, with
            // 48-pixel steps around each button icon.
            int x = SafeArea.X + SafeArea.Width - 16;
            int y = SafeArea.Y + SafeArea.Height - 32;

            Rectangle rr = new Rectangle();

            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rr);
            x -= rr.Width;
            Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
            x -= 48;

            Font.Draw(FontStyle.Icons, x, y, "B", FontFlags.Left); // B
            x -= 48;

            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_OK], ref rr);
            x -= rr.Width;
            Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_OK], FontFlags.Left);
            x -= 48;

            Font.Draw(FontStyle.Icons, x, y, "A", FontFlags.Left); // A

            // The X prompt follows the same conditions as the Function1 branch in Update: delete
            // for a used slot, the trial option for an empty slot in trial mode.
            if (m_saveData[m_iChoice] != null)
            {
                x -= 48;

                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[34], ref rr);
                x -= rr.Width;
                Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[34], FontFlags.Left);
                x -= 48;

                Font.Draw(FontStyle.Icons, x, y, "X", FontFlags.Left); // X
            }
            else if (Guide.IsTrialMode)
            {
                x -= 48;

                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[82], ref rr);
                x -= rr.Width;
                Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[82], FontFlags.Left);
                x -= 48;

                Font.Draw(FontStyle.Icons, x, y, "X", FontFlags.Left); // X

            }


            SpriteBatch.End();

            Font.End();
        }

        public void OnDeleteGame(Event e)
        {
            // The answer arrives as an EventYesNo. m_iChoice still names the slot that opened the
            // dialog, because Update does not move it while the overlay is open.
            EventYesNo eyn = e as EventYesNo;

            if (eyn.m_bYesNo)
            {
                GameData.DeleteSaveData("Game" + String.Format("{0:D}", m_iChoice) + ".xml");

                // Clearing the entry makes Update and Render treat the slot as empty without
                // reloading the files.
                m_saveData[m_iChoice] = null;
            }
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
    }
}
