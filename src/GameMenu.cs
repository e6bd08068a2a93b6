/*
 * Runs the pause menu that is drawn over a running game screen. The constructor makes itself the
 * parent's overlay and pauses the game, and every way out clears that overlay and unpauses. Update
 * moves a four-entry cursor and opens a confirmation dialog or an options menu as this menu's own
 * overlay. While that child overlay is open, Update skips its own input and Render hides the
 * entries. The confirmation handlers unregister their event, drop the child overlay and act only
 * on a yes answer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace CaveIn
{
    public class GameMenu : Screen
    {
        /// <summary>
        /// Screen whose overlay slot this menu fills; setting that slot to null is how the menu
        /// closes.
        /// </summary>
        Screen m_Parent;
        Texture2D m_texBkg;
        Texture2D m_texRock;

        /// <summary>
        /// Phase angle in radians for the pulsing selection icons, advanced one full turn per
        /// second and wrapped back to no more than 2π.
        /// </summary>
        float m_fParam = 0;
        /// <summary>
        /// Highlighted entry, 0 to 3; its label is s_strMenu[m_iChoice + 1].
        /// </summary>
        int m_iChoice = 0;
        /// <summary>
        /// Slot 0 is the title, 1 to 4 are the entries, 5 and 6 are the exit and restart prompts,
        /// and 7 and 8 are the dialog button labels. Being an instance field, each menu gets its
        /// own array, so the mode overrides below change only this menu.
        /// </summary>
        string[] s_strMenu = { CaveInGame.StringTable[20], 
                               CaveInGame.StringTable[21], 
                               CaveInGame.StringTable[22],
                               CaveInGame.StringTable[7],
                               CaveInGame.StringTable[0], 
                               CaveInGame.StringTable[23], 
                               CaveInGame.StringTable[24],
                               CaveInGame.StringTable[18],
                               CaveInGame.StringTable[19] };
        public GameMenu(Game game, Screen parent) : base(game) 
        {
            m_Parent = parent;
            m_Parent.SetOverlay(this);

            CaveInGame.GameData.Paused = true;

            // Only the restart label (slot 2) and the restart prompt (slot 6) depend on the mode;
            // survival is checked first, so it wins if both checks hold.
            if (CaveInGame.GameData.IsSurvivalMode())
            {
                s_strMenu[2] = CaveInGame.StringTable[60];
                s_strMenu[6] = CaveInGame.StringTable[79];
            }
            else if (CaveInGame.GameData.IsBattleMode())
            {
                s_strMenu[2] = CaveInGame.StringTable[161];
                s_strMenu[6] = CaveInGame.StringTable[162];
            }
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\black");
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");
            base.OnEnterScreen(prevScreen);
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // With a child dialog open, only the base update runs, so this menu ignores input and
            // its pulse phase stays frozen.
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            float elapsed = (float)elapsedTime.TotalSeconds;
            // Closing here does not return early, so the rest of Update still runs in the same
            // frame.
            if (MenuStartPressed())
            {
                m_Parent.SetOverlay(null);
                CaveInGame.GameData.Paused = false;
            }

            // Left and right do nothing, but because of the else-if chain they block down, up,
            // select and back in that frame.
            if (MenuRightPressed() || MenuLeftPressed())
            {
            }
            else if (MenuDownPressed())
            {
                // The cursor stops at the last entry with no wraparound, and no sound plays when
                // it is already there.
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
                PlaySound_Accept();

                // 0 resumes, 1 restarts after confirmation, 2 opens options and 3 exits after
                // confirmation.
                if (m_iChoice == 0)
                {
                    m_Parent.SetOverlay(null);
                    CaveInGame.GameData.Paused = false;
                }
                else if (m_iChoice == 1)
                {
                    // The handler is registered before the dialog is created, and the dialog gets
                    // the same event name, so its answer reaches OnRestartLevelConfirm.
                    CaveInGame.GameData.RegisterEvent("RestartLevelConfirm", OnRestartLevelConfirm);
                    overlay = new YesNoMenu(GameInstance, this, s_strMenu[6], s_strMenu[7], s_strMenu[8], "RestartLevelConfirm");
                }
                else if (m_iChoice == 2)
                {
                    overlay = new GameOptionsMenu(GameInstance, this);
                }
                else if (m_iChoice == 3)
                {
                    CaveInGame.GameData.RegisterEvent("ExitGameConfirm", OnExitGameConfirm);
                    overlay = new YesNoMenu(GameInstance, this, s_strMenu[5], s_strMenu[7], s_strMenu[8], "ExitGameConfirm");
                }

            }
            else if (MenuBackPressed())
            {
                m_Parent.SetOverlay(null);
                CaveInGame.GameData.Paused = false;
            }


            // At 60 frames per second, elapsed is about 0.0167 s and adds about 0.105 rad; the
            // loop removes as many whole turns as a long frame adds.
            m_fParam += (float)(MathHelper.TwoPi * elapsed);
            while (m_fParam > MathHelper.TwoPi)
            {
                m_fParam -= MathHelper.TwoPi;
            }
            return base.Update(time, elapsedTime);
        }

        void OnExitGameConfirm(Event e)
        {
            EventYesNo ee = (EventYesNo)e;
            CaveInGame.GameData.UnregisterEvent("ExitGameConfirm", OnExitGameConfirm);
            // Clearing the child overlay lets Update handle input again and lets Render draw the
            // entries; a no answer leaves the game paused.
            overlay = null;

            if (ee.m_bYesNo)
            {
                CaveInGame.GameData.Event(new Event("ExitGame"));
                m_Parent.SetOverlay(null);
                CaveInGame.GameData.Paused = false;
            }
        }

        void OnRestartLevelConfirm(Event e)
        {
            EventYesNo ee = (EventYesNo)e;
            CaveInGame.GameData.UnregisterEvent("RestartLevelConfirm", OnRestartLevelConfirm);
            overlay = null;

            if (ee.m_bYesNo)
            {
                m_Parent.SetOverlay(null);
                CaveInGame.GameData.Paused = false;

                // Before RestartRequested is raised, a Trigger_CaveIn entity is created at the
                // origin with iParam4 set to 1.
                EntityDesc desc = new EntityDesc();
                desc.type = EntityType.Trigger_CaveIn;
                desc.x = 0;
                desc.y = 0;
                desc.z = 0;
                desc.param1 = 0;
                desc.param2 = 0;
                desc.param3 = 0;
                desc.iParam4 = 1;
                CaveInGame.GameData.CreateEntity(desc);
                CaveInGame.GameData.Event(new Event("RestartRequested"));
            }
        }

        public override void Render()
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphics.GraphicsDevice;

            device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Font.Begin();

            // A black texture stretched over the fixed drawing area, tinted to (32, 32, 32) at
            // alpha 180, dims the game underneath.
            SpriteBatch.Draw(m_texBkg, new Rectangle(0, 0, CaveInGame.FixedDrawingWidth, CaveInGame.FixedDrawingHeight), new Color(32, 32, 32, 180));

            Font.Draw(FontStyle.CaveDefault64, 640, 150, s_strMenu[0], FontFlags.Center);

            if (overlay == null)
            {
                for (int i = 0; i < 4; i++)
                {
                    // The entries are centred on x = 640 at y = 300, 340, 380 and 420.
                    Font.Draw(FontStyle.CaveDefaultGrey24, 640, 300 + 40 * i, s_strMenu[i + 1], FontFlags.Center);
                }

                Rectangle rcChoice;
                int iChoicePos = 300 + 40 * m_iChoice;

                rcChoice = new Rectangle();
                Font.CalcTextRect(FontStyle.CaveDefaultGrey24, s_strMenu[m_iChoice + 1], ref rcChoice);

                // Since the cosine stays within ±1, the icon size swings between 28 and 44 pixels;
                // at phase 0 it is 44, with an offset of 22, so the icon is centred on the text's
                // middle.
                int iChoiceSize = (int)(Math.Cos(m_fParam) * 8 + 36);
                int iChoiceOffset = iChoiceSize / 2;
                // Each icon sits 15 pixels outside the text edge. For text 200 wide at phase 0,
                // the left icon starts at x = 640 - 100 - 15 - 44 = 481 and the right one at 755.
                Rectangle rcLeft = new Rectangle(640 - rcChoice.Width / 2 - 15 - iChoiceSize, iChoicePos + (rcChoice.Height) / 2 - iChoiceOffset, iChoiceSize, iChoiceSize);
                Rectangle rcRight = new Rectangle(640 + rcChoice.Width / 2 + 15, iChoicePos + (rcChoice.Height) / 2 - iChoiceOffset, iChoiceSize, iChoiceSize);

                SpriteBatch.Draw(m_texRock, rcLeft, Color.White);
                SpriteBatch.Draw(m_texRock, rcRight, Color.White);
            }

            SpriteBatch.End();
            Font.End();

            base.Render();
        }
    }
}
