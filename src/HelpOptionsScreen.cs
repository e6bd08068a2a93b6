/*
 * Shows a three-item menu whose selection opens the how-to, options or credits screen, and whose
 * back button returns to the main menu. Update moves the highlight and returns the next screen, or
 * defers to the base screen. Render draws the items, two pulsing rock icons beside the highlighted
 * one and button hints at the bottom right. While an overlay is present, both skip all menu work.
 */
#region Using Statements
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion


namespace CaveIn
{
	public class HelpOptionsScreen : TitleScreen
	{
		#region Initialization

		private const int			fMenuStartY = 420;
		private const int			fMenuSpacing = 40;
		/// <summary>
		/// Must equal the length of s_strMenu and the number of cases handled in Update, since both
		/// are indexed by the choice.
		/// </summary>
		private const int			iMenuItems = 3;

		private string[]			s_strMenu =
									new string[]
										{
											 CaveInGame.StringTable[6],
											 CaveInGame.StringTable[7],
											 CaveInGame.StringTable[8],
										};


		private Texture2D			m_texCrumble;
		private Texture2D			m_texRock;

		private int					m_iChoice = 0;
		/// <summary>
		/// Phase in radians, advanced one full turn per second; it drives the pulsing size of the
		/// rock icons.
		/// </summary>
		private float				m_fParam = 0.0f;
		
		public HelpOptionsScreen(Game game)
			: base(game)
		{
			SetMuted(true);
		}


		#endregion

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
			// With an overlay up, menu input is ignored and only the base screen updates.
			if (overlay != null)
				return base.Update(time, elapsedTime);

			float			fElapsedTime = (float)elapsedTime.TotalSeconds;
			
			int				iNewChoice = m_iChoice;
			
			m_fParam += MathHelper.TwoPi * fElapsedTime;
			
			// A loop rather than a single subtraction, so a long frame still leaves the phase
			// within 0..2π.
			while (m_fParam > MathHelper.TwoPi)
				m_fParam -= MathHelper.TwoPi;
		
			// Any frame with left or right held ignores up, down, select and back entirely.
			if (!MenuRightPressed() && !MenuLeftPressed())
			{
				// Clamped, not wrapped: pressing down on item 2 leaves it at 2.
				if( MenuDownPressed() )
					iNewChoice = Math.Min(iMenuItems-1, m_iChoice + 1);
				else if( MenuUpPressed() )
					iNewChoice = Math.Max( 0, m_iChoice -1 );
				else if (MenuSelectPressed())
				{
					PlaySound_Accept();
					// Uses the current choice; the else-if chain means a move and a select never
					// happen in the same frame.
					switch( m_iChoice )
					{
						case 0:
							
							return new HowToScreen2(GameInstance);
						
						case 1:
							
							return new GameOptionsScreen(GameInstance);
						
						case 2:
							
							return new CreditScreen(GameInstance);
							
					}
				}
				else if (MenuBackPressed())
				{
					PlaySound_Back();
					return new MainMenuScreen(GameInstance);
				}
			}

			// The sound plays only on a real change, so pressing past either end is silent.
			if (m_iChoice != iNewChoice )
			{
				PlaySound_SelectChange();
				m_iChoice = iNewChoice;
			}
 
			return base.Update(time, elapsedTime);
		}
		
		public override void Render()
		{
			IGraphicsDeviceService gds  = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = gds.GraphicsDevice;
           
			// Base content is drawn first so the menu appears on top; with an overlay the menu is
			// not drawn at all.
			base.Render();
			
			if( overlay != null )
				return;
		
			Font.Begin();
			SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			device.RenderState.DepthBufferWriteEnable = false;
						
			int				i;
			for(i = 0; i < iMenuItems; ++i)
			{
				Font.Draw(
					FontStyle.CaveDefaultGrey24,
					640,
					fMenuStartY + i * fMenuSpacing,
					s_strMenu[i],
					FontFlags.Center);
			}
			
			Rectangle			r = new Rectangle();
			
			Font.CalcTextRect(
				FontStyle.CaveDefaultGrey24,
				s_strMenu[m_iChoice],
				ref r );
				
			// Cosine ranges over -1..1, so the icon side pulses between 28 and 44 pixels; at phase
			// 0 it is 44.
			int				iOsc = (int)(Math.Cos(m_fParam) * 8.0 + 36.0);
			
			int				iHalf = iOsc / 2;
			
			// Its right edge sits 15 pixels left of the centred text, and it is vertically centred
			// on the highlighted row via iHalf.
			Rectangle		rcLeft =
							new Rectangle(
								640 - r.Width / 2 - 15 - iOsc,
								fMenuStartY + fMenuSpacing * m_iChoice + r.Height / 2 - iHalf,
								iOsc,
								iOsc);

			Rectangle		rcRight = 			
							new Rectangle(
								640 + r.Width / 2 + 15,
								fMenuStartY + fMenuSpacing * m_iChoice + r.Height / 2 - iHalf,
								iOsc,
								iOsc);

				
				SpriteBatch.Draw(
					m_texRock,
					rcLeft,
					Color.White );

				SpriteBatch.Draw(
					m_texRock,
					rcRight,
					Color.White );
			

			
		// Hints are laid out right to left from 16 pixels inside the safe area's right edge; each
		// text width is subtracted before drawing so the text ends at the previous position.
		int				iX = SafeArea.X + SafeArea.Width - 16;
		int				iY = SafeArea.Y + SafeArea.Height - 32;
		
		r = new Rectangle();
		
		Font.CalcTextRect(
			FontStyle.Adventure16,
			CaveInGame.StringTable[StringTable.MENU_BACK],
			ref r);
		
		iX -= r.Width;
		
		Font.Draw(
			FontStyle.Adventure16,
			iX, iY,
			CaveInGame.StringTable[StringTable.MENU_BACK],
			FontFlags.Left );

		// Each button glyph gets a fixed 48-pixel slot.
		iX -= 48;
		
		Font.Draw(
			FontStyle.Icons,
			iX, iY,
			"B",
			FontFlags.Left );

		iX -= 48;
		
		// Reuses r, which CalcTextRect overwrites with the size of the OK text.
		Font.CalcTextRect(
			FontStyle.Adventure16,
			CaveInGame.StringTable[StringTable.MENU_OK],
			ref r);
		
		iX -= r.Width;
		
		Font.Draw(
			FontStyle.Adventure16,
			iX, iY,
			CaveInGame.StringTable[StringTable.MENU_OK],
			FontFlags.Left );
	
	
		iX -= 48;
		
		Font.Draw(
			FontStyle.Icons,
			iX, iY,
			"A",
			FontFlags.Left );

					
			// Closed in the reverse order of the Begin calls above.
			SpriteBatch.End();
			Font.End();
		}


		public override void OnCreateDevice()
		{
			base.OnCreateDevice();
		}
	}
}
