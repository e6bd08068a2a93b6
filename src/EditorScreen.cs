/*
 * Front-end screen for browsing one world's custom maps, then opening them in the editor or
 * testing them in a game. Entering loads a highlight texture and the strings, builds a minimap
 * renderer and calls SetWorld(0). SetWorld loads ten level slots for that world, filling any
 * missing slot from a template map and saving it into that slot. Update moves the selection, opens
 * EditMapScreen, starts a test GameScreen or returns to the main menu. Render lays the minimaps
 * out in rows with a highlight behind the selected one, then draws the button hints right to left
 * along the bottom of the safe area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CaveIn
{
    public class EditorScreen : FrontEndScreen
    {
        MiniMap m_MiniMap;
        /// <summary>
        /// One entry per level slot of the current world, in slot order; indexed by m_iLevel.
        /// </summary>
        List<CaveData> m_CaveDataList;

        /// <summary>
        /// Starts at -1 so the first SetWorld(0) sees a change and builds the list.
        /// </summary>
        int m_iWorld = -1;
        int m_iLevel;

        Texture2D textureSelect;

        public EditorScreen(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            m_CaveDataList = new List<CaveData>();
        }

        /// <summary>
        /// OnEnterScreen
        /// </summary>
        /// <param name="prevScreen"></param>
        public override void OnEnterScreen(Screen prevScreen)
        {
            textureSelect = CaveInTextureSet.LoadTexture("UI/White");

            CaveInGame.GameData.LoadStrings();

            base.OnEnterScreen(prevScreen);

            m_MiniMap = new MiniMap(SpriteBatch, true);

            SetWorld(0);
        }

        /// <summary>
        /// OnExitScreen
        /// </summary>
        /// <param name="nextScreen"></param>
        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public void SetLevel(int iLevel)
        {
            // Clamps to 0 through Count-1. With an empty list, Count-1 is -1 and the outer Max
            // turns it into 0.
            m_iLevel = Math.Max(Math.Min(iLevel, m_CaveDataList.Count - 1), 0);
        }

        public void SetWorld(int iWorld)
        {
            // The world index is clamped to 0 through 100. Calling again with the current world
            // does nothing, leaving the list and selection as they are.
            iWorld = Math.Max(Math.Min(iWorld, 100), 0);

            if (m_iWorld != iWorld)
            {
                m_iWorld = iWorld;
                m_iLevel = 0;

                // Build the level list.
                m_CaveDataList.Clear();
                // Each world has ten slots, 0 through 9.
                for (int i = 0; i < 10; i++)
                {
                    CaveData caveData = EditMapScreen.LoadCaveData(m_iWorld, i, true);
                    if (null == caveData)
                    {
                        // Create dummy data (5x5)?
                        caveData = EditMapScreen.LoadCaveData(99, 5, false);
                        if (null == caveData)
                        {
                            return;
                        }
                        // Saving the template into the slot means the next load of this slot finds
                        // a file.
                        EditMapScreen.SaveCaveData(caveData, m_iWorld, i);
                    }

                    m_CaveDataList.Add(caveData);
                }
            }
        }

        /// <summary>
        /// Update
        /// </summary>
        /// <param name="time"></param>
        /// <param name="elapsedTime"></param>
        /// <returns></returns>
        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float seconds = (float)elapsedTime.TotalSeconds;

            if (MenuRightPressed())
            {
                SetLevel(m_iLevel + 1);
            }
            else if (MenuLeftPressed())
            {
                SetLevel(m_iLevel - 1);
            }
            else if (MenuDownPressed() ||
                     MenuUpPressed())
            {
            }
            else if (MenuSelectPressed())
            {
                // The map is reloaded from storage rather than taken from m_CaveDataList; if that
                // fails, a fresh map from CaveData.New is edited instead.
                CaveData caveData = EditMapScreen.LoadCaveData(m_iWorld, m_iLevel, true);
                if (null == caveData)
                {
                    caveData = new CaveData();
                    caveData.New();
                }
                return new EditMapScreen(GameInstance, m_iWorld, m_iLevel, caveData);
            }
            else if (MenuFunction1Pressed())
            {
                CaveData caveData = EditMapScreen.LoadCaveData(m_iWorld, m_iLevel, true);
                if (null != caveData)
                {
                    CaveInGame.GameData.NewGame(4); // save slot 4 (Game4.xml), apart from the game select slots 0..2
                    // Encodes the slot as a level number. World 2, slot 3 gives 5000 + 20 + 4 =
                    // 5024, and LastLevel becomes 5023.
                    CaveInGame.GameData.Level = 5000 + (10 * m_iWorld) + (m_iLevel + 1);
                    CaveInGame.GameData.LastLevel = Math.Max(0, CaveInGame.GameData.Level - 1);
                    CaveInGame.GameData.CustomLevels = true;

                    return new GameScreen(GameInstance);
                }
            }
            else if (MenuBackPressed())
            {
                PlaySound_Back();
                return new MainMenuScreen(GameInstance);
            }

            // The minimap animates only after OnEnterScreen has created it.
            if (null != m_MiniMap)
            {
                m_MiniMap.Update(seconds);
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphicsDeviceService = GameInstance.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            GraphicsDevice device = graphicsDeviceService.GraphicsDevice;

            device.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);

            base.Render();

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Font.Begin();           
            Font.Draw(FontStyle.CaveDefault, CaveInGame.FixedDrawingWidth / 2, SafeArea.Y, CaveInGame.StringTable[(int)LS.EDITORTITLE], FontFlags.Center);

            if (null != m_MiniMap)
            {
                // Each map is drawn at 8 pixels per cell, and x advances by its width plus two
                // cells: a 10-wide map moves x by 96. yMax tracks the tallest map so far and sets
                // the row height.
                int i = 0;
                int x = SafeArea.X;
                int y = SafeArea.Y + 64;
                int ipad = 6;
                int yMax = 0;
                foreach (CaveData c in m_CaveDataList)
                {
                    if (i == m_iLevel)
                    {
                        // The highlight extends ipad+1 = 7 pixels past every edge, so a 10-wide
                        // map gets a 94-pixel-wide rectangle.
                        SpriteBatch.Draw(textureSelect, new Rectangle(x - ipad - 1, y - ipad - 1, (8 * c.CaveSizeX) + (2 * (ipad + 1)), (8 * c.CaveSizeZ) + (2 * (ipad + 1))), Color.White);
                    }
                    m_MiniMap.Render(x, y, 8/*cellIconSize*/, 0/*iBorder*/, c, null, 1.0f);
                    x += 8/*cellIconSize*/ * (c.CaveSizeX + 2);
                    yMax = Math.Max(yMax, c.CaveSizeZ);

                    // The layout wraps only when the counter reaches 5, so ten maps form two rows
                    // of five.
                    if (++i == 5)
                    {
                        x = SafeArea.X;
                        y += 8/*cellIconSize*/ * (yMax + 2);
                    }
                }
                // The "NEW MAP" label is drawn only when fewer than ten maps were loaded, in the
                // next free slot; like a map, it wraps the row after it.
                if (i < 10)
                {
                    Font.Draw(FontStyle.Adventure16, x, y, "NEW MAP", FontFlags.Left);
                    if (++i == 5)
                    {
                        x = SafeArea.X;
                        y += 8/*cellIconSize*/ * (yMax + 2);
                    }
                }
            }

            SpriteBatch.End();

            // Hints are placed from the right edge leftward. Each label's width is subtracted
            // before drawing it, then 48 pixels go to its button icon and a 36-pixel gap follows.
            int iX = SafeArea.X + SafeArea.Width - 16;
            int iY = SafeArea.Y + SafeArea.Height - 32;

            Rectangle rect = new Rectangle();
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_BACK], ref rect);
            iX = iX - rect.Width;
            Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_BACK], FontFlags.Left);

            iX -= 48;
            Font.Draw(FontStyle.Icons, iX, iY, "B", FontFlags.Left);
            iX -= 36;

            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_SELECT], ref rect);
            iX = iX - rect.Width;
            Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_SELECT], FontFlags.Left);

            iX -= 48;
            Font.Draw(FontStyle.Icons, iX, iY, "A", FontFlags.Left);
            iX -= 36;

            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_TESTMAP], ref rect);
            iX = iX - rect.Width;
            Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_TESTMAP], FontFlags.Left);

            iX -= 48;
            Font.Draw(FontStyle.Icons, iX, iY, "X", FontFlags.Left);
            iX -= 36;

            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_CHANGELEVEL], ref rect);
            iX = iX - rect.Width;
            Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_CHANGELEVEL], FontFlags.Left);

            iX -= 48;
            // Both the L and R icons sit to the left of the change-level label.
            Font.Draw(FontStyle.Icons, iX, iY, "L", FontFlags.Left);
            iX -= 36;
            Font.Draw(FontStyle.Icons, iX, iY, "R", FontFlags.Left);

            Font.End();
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
    }
}
