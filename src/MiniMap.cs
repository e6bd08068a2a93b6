/*
 * Draws a top-down map of the cave from tile textures, with icons for entities. Textures are
 * loaded into three lists whose order Render relies on when it indexes them. With game data
 * present, live entities are placed at fractional tile positions derived from world coordinates.
 * Without it, the cave's placed entity descriptors are drawn at whole tiles instead, including
 * triggers. Update drives a timer that alternates the miner icon between two frames.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace CaveIn
{

    /// <summary>
    /// Callers create it with a SpriteBatch and drive it through Update and Render; Render issues
    /// SpriteBatch.Draw calls only and does not call Begin or End.
    /// </summary>
    public class MiniMap
    {
		public MiniMap( SpriteBatch batch, bool bShowCaveColor )
		{
			m_batch = batch;
			m_bShowCaveColor = bShowCaveColor;
			
			// Fills the texture lists before any Render call can index them.
			Init();
		}
		public SpriteBatch SpriteBatch
		{
			get
			{
				return m_batch;
			}
		}		             
		public void OnCreateDevice()
		{
			Init();
		}	
				
		private void Init()
		{
			// Index order used by Render: 0 wall and collapse, 1 pit, 2 floor (also no-drop, exit
			// and blackout), 3 rock thrower, 4 save, 5 extra life, 6 dynamite, 7 pit tile, 8
			// steam, 9 map background, 10 stalactite.
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Stone ) );        
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Pit ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Floor ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.RockThrower ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Save ) );    
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.ExtraLife ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( "UI/Dynamite" ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( "UI/Pittile" ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( "UI/Steam" ) );
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( "UI/White" ) );    
			textureCaveMini.Add( CaveInTextureSet.LoadTexture( "UI/stalagtite" ) );
			
			
	        // Indexed by rock colour, 0..7.
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Blue ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Red ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Green ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Purple ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Yellow ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Orange ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Cyan ) );
	        textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Grey ) );
			
	        // Indexed 0..2 by the miner's iParam4. Each is a sheet of 16x16 frames: the column is
	        // the animation frame and the row is the facing.
	        texturePlayerMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.PlayerRedAnim ) );        
	        texturePlayerMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.PlayerBlueAnim ) );
	        texturePlayerMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.MinerAnim ) );		
		}


		public void Update( float elapsedTime )
		{
						
			// Cycles through 0..1 seconds; Render shows the second miner frame during the upper
			// half.
			animForMini += elapsedTime;
			if( animForMini > 1.0f )
			{
				animForMini -= 1.0f;
			}
		}
			
		public void Render( float fAlpha )
		{
			int w = CaveInGame.GameData.CaveData.CaveSizeX;
		
			// Right-aligns a map of 16-pixel tiles 16 pixels from the right edge; for w = 20 the
			// map spans 320 pixels, starting at FixedDrawingWidth - 336.
			int nMX = (CaveInGame.FixedDrawingWidth-16-16*w);
			int nMZ = 32;
			
			Render( nMX, nMZ, 16,0, CaveInGame.GameData.CaveData, CaveInGame.GameData, fAlpha ); 
			
		}                
		
	
	
		public void Render( int nMX, int nMZ, int iTileSize, int iSpacing, CaveData caveData,  GameData gameData,  float fAlpha )
		{
			
			// With no cave data, nothing is drawn.
			if (caveData != null)
			{
				int w = caveData.CaveSizeX;
				int h = caveData.CaveSizeZ;

				Rectangle r = new Rectangle(0, 0, iTileSize, iTileSize);

				// cA is untinted, cB is a 75% grey, cC is red; all three share the caller's alpha.
				Vector4 vA = new Vector4(1.0f, 1.0f, 1.0f, fAlpha);
				Vector4 vB = new Vector4(0.75f, 0.75f, 0.75f, fAlpha);
				Vector4 vC = new Vector4(1.0f, 0.0f, 0.0f, fAlpha);

				Color cA = new Color(vA);
				Color cB = new Color(vB);
				Color cC = new Color(vC);

				if (m_bShowCaveColor)
				{
					// Background
					Vector4 v = caveData.CaveColor;
					v.W = fAlpha;
					Color col = new Color(v);

					// A tile of background 4 pixels wider on each side than the grid, using
					// texture 9 tinted with the cave colour.
					SpriteBatch.Draw(textureCaveMini[9],
							new Rectangle(nMX - 4, nMZ - 4, caveData.CaveSizeX * (iTileSize + iSpacing) + 8, caveData.CaveSizeZ * (iTileSize + iSpacing) + 8), col);
				}

				for (int x = 0; x < w; ++x)
				{

					for (int z = 0; z < h; ++z)
					{
						CaveTile ct = caveData.GetTile(x, z);

						r.X = nMX + x * (iTileSize + iSpacing);
						r.Y = nMZ + z * (iTileSize + iSpacing);

						// The masked type picks the texture and the other flags pick the tint; a
						// type not listed here draws nothing for that cell.
						switch (ct.flags & CaveTiles.TypeMask)
						{
							case CaveTiles.Flat:

								// No-drop floor is tinted red, the alternate floor grey, and plain
								// floor is untinted.
								if ((ct.flags & CaveTiles.Flag_NoDrop) != 0)
								{
									SpriteBatch.Draw(textureCaveMini[2], r, cC);
								}
								else
								{
									if ((ct.flags & CaveTiles.Flag_AltColor) != 0)
									{
										SpriteBatch.Draw(textureCaveMini[2], r, cB);
									}
									else
									{
										SpriteBatch.Draw(textureCaveMini[2], r, cA);
									}
								}

								break;


							case CaveTiles.Pit:

								// A pit flagged no-fall is drawn as floor.
								if ((ct.flags & CaveTiles.Flag_NoFall) != 0)
								{
									SpriteBatch.Draw(textureCaveMini[2], r, cA);
								}
								else
								{
									SpriteBatch.Draw(textureCaveMini[1], r, cA);
								}

								break;

							case CaveTiles.Wall:

								SpriteBatch.Draw(textureCaveMini[0], r, cA);

								break;

							case CaveTiles.Stalactite:

								SpriteBatch.Draw(textureCaveMini[10], r, cA);

								break;

						}



					}

				}



				if (gameData != null)
				{

					for (int i = 0; i < gameData.EntityList.Count; ++i)
					{
						Entity e = gameData.EntityList[i];

						// Fractional tile coordinates let icons slide between cells; if sizeTile
						// were 72, X = 108 gives 1.5 and, with 16-pixel tiles, r.X = nMX + 24.
						float x = e.Transform.Position.X / CaveData.sizeTile;
						float z = e.Transform.Position.Z / CaveData.sizeTile;

						// Entities outside the cave's tile range are skipped; r keeps the
						// iTileSize width and height set above.
						if (x >= 0 && z >= 0 && x <= w - 1 && z <= h - 1)
						{

							r.X = nMX + (int)(x * (iTileSize + iSpacing));
							r.Y = nMZ + (int)(z * (iTileSize + iSpacing));


							switch (e.Desc.type)
							{

								case EntityType.Rock:
									{
										// Colours above 7 are drawn with the last rock texture.
										int n = e.Desc.iParam4;
										if (n > 7)
										{
											n = 7;
										}
										SpriteBatch.Draw(textureRockMini[n], r, cA);
										break;
									}
								case EntityType.Miner:
									{
										int anim = 0;
										// Sprite row by facing: -X gives 3, +X gives 2, -Z gives
										// 1, and anything else, including +Z or a non-axis
										// direction, gives 0. Exact float comparison is used.
										if (e.DestFaceDir.X == -1.0f)
											anim = 3;
										else if (e.DestFaceDir.X == 1.0f)
											anim = 2;
										else if (e.DestFaceDir.Z == -1.0f)
											anim = 1;
										else
											anim = 0;

										int anim2 = 0;
										if (animForMini > 0.5f)
											anim2 = 1;

										Rectangle r2 = new Rectangle(0, 0, 16, 16);
										r2.X = anim2 * 16;
										r2.Y = anim * 16;

										int n = e.Desc.iParam4;
										if (n > 2)
										{
											n = 2;
										}

										// r2 selects one 16x16 frame from the sheet, and it is
										// scaled to fill r.
										SpriteBatch.Draw(texturePlayerMini[n], r, r2, cA);
									}
									break;

								case EntityType.Collapse:

									SpriteBatch.Draw(textureCaveMini[0], r, cA);
									break;

								case EntityType.RockThrower:

									SpriteBatch.Draw(textureCaveMini[3], r, cA);
									break;


								case EntityType.Save:

									SpriteBatch.Draw(textureCaveMini[4], r, cA);
									break;

								case EntityType.ExtraLife:

									SpriteBatch.Draw(textureCaveMini[5], r, cA);
									break;

								case EntityType.Dynamite:

									SpriteBatch.Draw(textureCaveMini[6], r, cA);
									break;

							}

						}

					}

				}
				else
				{

					// Without game data, the cave's descriptors are drawn at whole tile positions
					// d.x and d.z, spaced by iTileSize only.
					for (int i = 0; i < caveData.EntityDesc.Count; i++)
					{

						EntityDesc d = caveData.EntityDesc[i];

						// The width and height are set again for each descriptor before r is
						// positioned.
						r.Width = iTileSize;
						r.Height = iTileSize;

						r.X = nMX + d.x * r.Width;
						r.Y = nMZ + d.z * r.Height;


						switch (d.type)
						{

							case EntityType.Rock:
								{
									// Colour is clamped at both ends into the rock texture range
									// 0..7.
									int n = Math.Min( Math.Max( d.iParam4, 0 ), 7 );
									SpriteBatch.Draw(textureRockMini[n], r, cA);

								}
								break;
							case EntityType.Miner:
								{

									// Placed miners always use the first facing row; only the
									// frame animates.
									int anim = 0;
									int anim2 = 0;
									if (animForMini > 0.5f)
										anim2 = 1;

									Rectangle r2 = new Rectangle(0, 0, 16, 16);
									r2.X = anim2 * 16;
									r2.Y = anim * 16;


									// In the editor, an unset miner colour of -1 is shown with the
									// first player texture, and the toggle -2 with the second.
									int n = d.iParam4 == -1 ? 0 : d.iParam4 == -2 ? 1 : d.iParam4;
									if (n > 2)
									{
										n = 2;
									}

									SpriteBatch.Draw(texturePlayerMini[n], r, r2, cA);
								}
								break;

							case EntityType.Collapse:

								// Drawn grey, unlike the untinted collapse icon in the live view.
								SpriteBatch.Draw(textureCaveMini[0], r, cB);
								break;

							case EntityType.RockThrower:

								SpriteBatch.Draw(textureCaveMini[3], r, cA);
								break;

							case EntityType.Save:

								SpriteBatch.Draw(textureCaveMini[4], r, cA);
								break;

							case EntityType.ExtraLife:

								SpriteBatch.Draw(textureCaveMini[5], r, cA);
								break;

							case EntityType.Dynamite:

								SpriteBatch.Draw(textureCaveMini[6], r, cA);
								break;

							case EntityType.PitTile:
								{
									// A pit tile with iParam3 of 1 is untinted; any other value
									// draws it grey.
									if (d.iParam3 == 1)
									{
										SpriteBatch.Draw(textureCaveMini[7], r, cA);
									}
									else
									{

										SpriteBatch.Draw(textureCaveMini[7], r, cB);
									}

									break;
								}

							case EntityType.Steam:
								{
									SpriteBatch.Draw(textureCaveMini[8], r, cA);
								}
								break;

							case EntityType.Trigger_SpawnRock:

								{
									// A spawn trigger's iParam4 is one above the rock colour it
									// shows, so 1 gives colour 0 and 9 gives 7.
									int n = Math.Min( Math.Max( d.iParam4-1, 0 ), 7 );
									if (n > 7)
									{
										n = 7;
									}

									SpriteBatch.Draw(textureRockMini[n], r, cA);
								}
								break;

							case EntityType.Trigger_Collapse:

								SpriteBatch.Draw(textureCaveMini[0], r, cB);
								break;

							case EntityType.Trigger_BlackOut:
								{
									// Shades the whole grid with half-alpha black. Descriptors
									// that come earlier in the list are darkened, and later ones
									// draw over the shade.
									Vector4 vD = new Vector4(0.0f, 0.0f, 0.0f, fAlpha * 0.5f);
									Color cD = new Color(vD);
									SpriteBatch.Draw(textureCaveMini[2], new Rectangle(nMX,nMZ, caveData.CaveSizeX * iTileSize,caveData.CaveSizeZ * iTileSize), cD );
								}
								break;

							case EntityType.Trigger_ExitLevel:

								SpriteBatch.Draw(textureCaveMini[2], r, cA);
								break;

							default:

								break;


						}


					}

				}







			}


			
		}


		protected SpriteBatch m_batch;
	


		/// <summary>
		/// The constructor arguments are only starting capacities; Init adds more entries than
		/// that.
		/// </summary>
		List<Texture2D>	textureCaveMini = new List<Texture2D>(2);



		List<Texture2D> textureRockMini = new List<Texture2D>(8);
		List<Texture2D> texturePlayerMini = new List<Texture2D>(2);
				
		/// <summary>
		/// Seconds into the current one-second miner animation cycle.
		/// </summary>
		float animForMini = 0.0f;

		bool m_bShowCaveColor = false;

	}
}
