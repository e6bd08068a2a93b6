/*
 * Draws a minimap of the cave with a SpriteBatch. Each tile becomes one square at the given
 * origin, tile size and spacing. The texture (stone, floor or pit) and the tint are chosen from
 * the tile's type bits and flags, all at the given alpha. Init loads textures into fixed-order
 * lists, and OnCreateDevice reloads them for a new device. Render only calls Draw, so beginning
 * and ending the batch is left to the caller.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class CaveDataMap
    {
        /// <summary>
        /// Render uses the Stone, Pit and Floor values (0, 1, 2) as indexes into textureCaveMini,
        /// which match the first three textures that Init loads.
        /// </summary>
        private enum TileType
        {
            Stone,
            Pit,
            Floor,
            Floor_NoDrop,
            Floor_Worn,
            Floor_NoDrop_Worn,
        }

        protected SpriteBatch m_batch;

        /// <summary>
        /// Cycles between 0 and 1 second in Update.
        /// </summary>
        float animForMini = 0;

        List<Texture2D> textureCaveMini = new List<Texture2D>(2);
        List<Texture2D> textureRockMini = new List<Texture2D>(8);
        List<Texture2D> texturePlayerMini = new List<Texture2D>(2);

        /// <summary>
        /// When true, Render first draws a rectangle in the cave color behind the tiles.
        /// </summary>
        bool m_bShowCaveColor = false;

        public CaveDataMap(SpriteBatch batch)
        {
            m_batch = batch;
            Init();
        }

        public SpriteBatch SpriteBatch
        {
            get { return m_batch; }
        }

        public void OnCreateDevice()
        {
            // Init appends, so the lists are emptied first and the fixed indexes point at the
            // textures of the new device.
            textureCaveMini.Clear();
            textureRockMini.Clear();
            texturePlayerMini.Clear();
            Init();
        }

        /// <summary>
        /// Index order matters: textureCaveMini holds Stone 0, Pit 1 and Floor 2 up to White 9, and
        /// Render uses White as the backing rectangle.
        /// </summary>
        private void Init()
        {
            textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Stone));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Pit));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Floor));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.RockThrower));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Save));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.ExtraLife));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/Dynamite"));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/Pittile"));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/Steam"));
            textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/White"));

            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Blue));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Red));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Green));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Purple));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Yellow));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Orange));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Cyan));
            textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Grey));

            // Three textures go into a list created with capacity 2; the capacity is only a
            // starting size.
            texturePlayerMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.PlayerRedAnim));
            texturePlayerMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.PlayerBlueAnim));
            texturePlayerMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.MinerAnim));
        }

        public void Update(float elapsedTime)
        {
            animForMini += elapsedTime;
            // Subtracting keeps the leftover time instead of dropping it. For example, 0.98 + 0.05
            // = 1.03 becomes 0.03.
            if (animForMini > 1f)
                animForMini -= 1f;
        }

        public void Render(int nMX, int nMZ, int iTileSize, int iSpacing, CaveData caveData, GameData gameData, float fAlpha)
        {
            if (caveData != null)
            {
                int numColumns = caveData.CaveSizeX;
                int numRows = caveData.CaveSizeZ;

                // One rectangle is reused for every tile; only X and Y change inside the loop.
                Rectangle dstRect = new Rectangle(0, 0, iTileSize, iTileSize);

                Vector4 vColorFloor = new Vector4(1.0f, 1.0f, 1.0f, fAlpha);
                // Floor tiles flagged with the alternate color are drawn at 75% brightness to set
                // them apart from plain floor tiles.
                Vector4 vColorFloorAlt = new Vector4(0.75f, 0.75f, 0.75f, fAlpha);
                Color colorFloor = new Color(vColorFloor);
                Color colorFloorAlt = new Color(vColorFloorAlt);

                if (m_bShowCaveColor)
                {
                    Vector4 vColorCave = caveData.CaveColor;
                    vColorCave.W = fAlpha;
                    Color colorCave = new Color(vColorCave);

                    // The backing rectangle extends 4 pixels past the grid on each side. A 10×8
                    // cave with tile 6 and spacing 1 gives 10·7 + 8 = 78 by 8·7 + 8 = 64 pixels.
                    SpriteBatch.Draw(textureCaveMini[9 /* White */], new Rectangle(nMX - 4, nMZ - 4, caveData.CaveSizeX * (iTileSize + iSpacing) + 8, caveData.CaveSizeZ * (iTileSize + iSpacing) + 8), colorCave);
                }

                // Columns run along X and rows along Z. Tile (i, j) is drawn at nMX + i·(size +
                // spacing); with size 6 and spacing 1, column 3 starts 21 pixels right of nMX.
                for (int i = 0; i < numColumns; i++)
                {
                    for (int j = 0; j < numRows; j++)
                    {
                        CaveTile tile = caveData.GetTile(i, j);

                        dstRect.X = nMX + i * (iTileSize + iSpacing);
                        dstRect.Y = nMZ + j * (iTileSize + iSpacing);

                        // Only the type bits pick the case. Any type not listed draws nothing,
                        // which leaves a gap in the map.
                        switch (tile.flags & CaveTiles.TypeMask)
                        {
                            case CaveTiles.Wall:
                            case CaveTiles.Stalactite:
                                SpriteBatch.Draw(textureCaveMini[(int)TileType.Stone], dstRect, colorFloor);
                                break;

                            case CaveTiles.Flat:
                                if ((tile.flags & CaveTiles.Flag_AltColor) == 0)
                                {
                                    SpriteBatch.Draw(textureCaveMini[(int)TileType.Floor], dstRect, colorFloor);
                                }
                                else
                                {
                                    SpriteBatch.Draw(textureCaveMini[(int)TileType.Floor], dstRect, colorFloorAlt);
                                }
                                break;

                            case CaveTiles.Pit:
                                // Pits flagged NoFall are drawn with the floor texture instead of
                                // the pit texture.
                                if ((tile.flags & CaveTiles.Flag_NoFall) != 0)
                                {
                                    SpriteBatch.Draw(textureCaveMini[(int)TileType.Floor], dstRect, colorFloor);
                                }
                                else
                                {
                                    SpriteBatch.Draw(textureCaveMini[(int)TileType.Pit], dstRect, colorFloor);
                                }
                                break;
                        }
                    }
                }
            }
        }
    }
}
