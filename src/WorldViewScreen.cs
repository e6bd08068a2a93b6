/*
 * Lets the player pick a cave from a grid of minimaps covering eight worlds of ten levels each.
 * SetWorld loads the ten map files of the chosen world into m_CaveDataList. Render draws them in
 * two rows of five, with the selected cave highlighted and its title above. Update moves the
 * selection with the menu directions. On select it sets the game's level number and returns a
 * GameScreen; on back it returns to the title or game select screen, depending on which screen
 * opened this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
    public class WorldViewScreen : FrontEndScreen
    {
        MiniMap m_MiniMap = null;

        List<CaveData> m_CaveDataList = null;
        /// <summary>
        /// Starts at -1 so that the SetWorld(0) call on entry differs from it and loads world 0.
        /// </summary>
        int m_iWorld = -1;
        int m_iLevel = 0;

        /// <summary>
        /// Set when this screen was entered from the TitleScreen. It makes select start a new game
        /// first and makes back return to the title.
        /// </summary>
        bool m_bFromCheat = false;

        public WorldViewScreen(Game game) : base(game)
        {
            m_CaveDataList = new List<CaveData>();
        }

        Texture2D textureSelect;

        public override void OnEnterScreen( Screen prevScreen )
        {
            textureSelect = CaveInTextureSet.LoadTexture("UI/White");

            CaveInGame.GameData.LoadStrings();

            base.OnEnterScreen(prevScreen);


            if ( prevScreen is TitleScreen )
            {
                m_bFromCheat = true;
            }
            else
            {
                m_bFromCheat = false;
            }

            m_MiniMap = new MiniMap(this.SpriteBatch, true);

            SetWorld(0);

        }

        public override void OnExitScreen( Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public void SetLevel( int iLevel )
        {
            // Clamped to 0..9, so pressing past either end keeps the selection on the first or
            // last level.
            m_iLevel = Math.Max(Math.Min(iLevel, 9), 0);
        }

        public void SetWorld( int iWorld )
        {
            // Clamped to 0..7. A move past either end yields the current world, so nothing reloads
            // and the level selection is kept.
            iWorld = Math.Max(Math.Min(iWorld, 7), 0);

            if ( m_iWorld != iWorld )
            {
                m_iWorld = iWorld;
                m_iLevel = 0;

                m_CaveDataList.Clear();
                for ( int i = 0; i < 10; ++i )
                {
                    // Map numbers are one-based across worlds: world 2 with level index 3 gives 24
                    // and loads "Maps/Map024.txt".
                    int iMap = (m_iWorld * 10) + i + 1;

                    string filename = string.Format("Maps/Map{0:D3}.txt", iMap);

                    CaveData cave = new CaveData();
                    cave.Load(filename, false);

                    m_CaveDataList.Add(cave);
                }
            }
        }

        override public Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float elapsedSeconds = (float)elapsedTime.TotalSeconds;

            // Only one input is handled per update, in this order of priority.
            if ( MenuRightPressed() )
            {
                SetLevel(m_iLevel + 1);
            }
            else if ( MenuLeftPressed() )
            {
                SetLevel(m_iLevel - 1);
            }
            else if ( MenuDownPressed() )
            {
                SetWorld(m_iWorld + 1);
            }
            else if ( MenuUpPressed() )
            {
                SetWorld(m_iWorld - 1);
            }

            else if ( MenuSelectPressed() )
            {
                if ( m_bFromCheat )
                {
                    CaveInGame.GameData.NewGame(0);
                }

                // Matches the map numbering in SetWorld, so world 2 with level index 3 sets Level
                // 24 and LastLevel 23. LastLevel is held at 0 or above.
                CaveInGame.GameData.Level = (10 * m_iWorld) + (m_iLevel + 1);
                CaveInGame.GameData.LastLevel = Math.Max(0, CaveInGame.GameData.Level - 1);
                // Returning here skips the minimap and base updates for this frame.
                return new GameScreen(GameInstance);
            }

            else if ( MenuBackPressed() )
            {
                PlaySound_Back();

                if ( m_bFromCheat )
                {
                    return new TitleScreen( GameInstance );
                }

                return new GameSelectScreen( GameInstance );
            }

            if ( m_MiniMap != null )
            {
                m_MiniMap.Update(elapsedSeconds);
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice graphicsDevice = graphicsDeviceService.GraphicsDevice;

            graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
            RenderBackground();

            // Two batches are open at once: this one for the highlight and minimaps, and Font's
            // own batch for the text.
            this.SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Font.Begin();

            if ( m_MiniMap != null )
            {
                int iIndex = 0;
                int x = SafeArea.X;
                int y = SafeArea.Y + 64;

                int maxHeight = 0;

                foreach( CaveData cave in m_CaveDataList )
                {
                    if ( iIndex == m_iLevel )
                    {
                        // The highlight is the cave's size at 8 pixels per cell plus a 7-pixel
                        // border on each side. It is drawn before the minimap so it sits behind
                        // it.
                        this.SpriteBatch.Draw(textureSelect, new Rectangle(x - 7, y - 7, (cave.CaveSizeX * 8) + 14, (cave.CaveSizeZ * 8) + 14), Color.White);

                        string title = cave.CaveTitle;
                        title += " - ";
                        title += cave.CaveSubtitle;
                        title = title.ToUpper();
                        Font.DrawWrap(FontStyle.Adventure16, SafeArea.X, SafeArea.Y, SafeArea.Width, SafeArea.Height, title, Color.White.ToVector4(), FontFlags.Left);
                    }

                    m_MiniMap.Render(x, y, 8, 0, cave, null, 1.0f);

                    // Each cave takes 8 pixels per cell plus a two-cell gap.
                    x += 8 * (cave.CaveSizeX + 2);

                    maxHeight = Math.Max(maxHeight, cave.CaveSizeZ);

                    // There is only one row break, after the fifth cave, so ten caves fill two
                    // rows. At that point maxHeight is the tallest cave of the first row.
                    if ( ++iIndex == 5 )
                    {
                        x = SafeArea.X;
                        y += 8 * (maxHeight + 2);
                    }
                }
            }

            this.SpriteBatch.End();

            {

                // Button hints are laid out right to left from the bottom-right of the safe area.
                // Each label is measured so its right edge lands on the current position, and its
                // button icon goes 48 pixels further left. Pairs are separated by 36 pixels.
                int iX = SafeArea.X + SafeArea.Width - 16;
                int iY = SafeArea.Y + SafeArea.Height - 32;

                Rectangle measureRect = new Rectangle();

                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_BACK], ref measureRect);
                iX -= measureRect.Width;
                Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_BACK], FontFlags.Left);
                iX -= 48;
                Font.Draw(FontStyle.Icons, iX, iY, "B", FontFlags.Left);

                iX -= 36;
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_SELECT], ref measureRect);
                iX -= measureRect.Width;
                Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_SELECT], FontFlags.Left);
                iX -= 48;
                Font.Draw(FontStyle.Icons, iX, iY, "A", FontFlags.Left);

                iX -= 36;
                // Entry 93 is read by number rather than by an LS name; its label is drawn beside
                // the U and D icons.
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[93], ref measureRect);
                iX -= measureRect.Width;
                Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[93], FontFlags.Left);
                iX -= 48;
                Font.Draw(FontStyle.Icons, iX, iY, "U", FontFlags.Left);
                iX -= 36;
                Font.Draw(FontStyle.Icons, iX, iY, "D", FontFlags.Left);

                iX -= 36;
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[(int)LS.TEXT_CHANGELEVEL], ref measureRect);
                iX -= measureRect.Width;
                Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[(int)LS.TEXT_CHANGELEVEL], FontFlags.Left);
                iX -= 48;
                Font.Draw(FontStyle.Icons, iX, iY, "L", FontFlags.Left);
                iX -= 36;
                Font.Draw(FontStyle.Icons, iX, iY, "R", FontFlags.Left);

            }

            Font.End();

            

            if ( overlay != null )
            {
                overlay.Render();
            }
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

    }
}
