/*
 * Lets the player choose one of two character badges, stored as index 0 or 1 in
 * m_SaveData.iPlayerSelected, then starts a game whose kind depends on m_iGame: -1 survival, -2
 * co-op survival, -3 battle, and any other value a numbered save slot. OnEnterScreen loads the
 * textures, Update turns menu input into selection changes or a returned next screen, and Render
 * draws the badges using the fade value m_fParam that Update advances. Player 2 input is switched
 * on when entering from MPMenuScreen and off on every exit.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SkinnedModel;

namespace CaveIn
{
	public class CharacterSelectScreen : FrontEndScreen
	{
		public CharacterSelectScreen( Game game, int iGame )
			: base ( game )
		{
			m_iGame = iGame;
		}
		public CharacterSelectScreen( Game game, int iGame, bool bSkipTutorialLevels )
			: base( game )
		{
			m_iGame = iGame;
			m_bSkipTutorialLevels = bSkipTutorialLevels;
		}
		public CharacterSelectScreen( Game game )
			: base ( game )
		{
			// This constructor selects survival mode; the Select and Back handlers both treat -1
			// that way.
			m_iGame = -1;
		}

		public override void OnEnterScreen( Screen prevScreen )
		{
			m_texBlack = CaveInTextureSet.LoadTexture( "UI\\Black" );
			m_texBadges[0] = CaveInTextureSet.LoadTexture( "UI\\FrontEnd\\Badge_Red" );
			m_texBadges[1] = CaveInTextureSet.LoadTexture( "UI\\FrontEnd\\Badge_Blue" );
			m_texBadgeSel = CaveInTextureSet.LoadTexture( "UI\\FrontEnd\\Badge_Select" );

			// Only arrivals from the multiplayer menu get a second player's input; OnExitScreen
			// turns it off again whichever screen follows.
			if( prevScreen is MPMenuScreen )
				EnablePlayer2Input( true );

			base.OnEnterScreen( prevScreen );
		}

		public override void OnExitScreen( Screen nextScreen )
		{
			EnablePlayer2Input( false );

			base.OnExitScreen( nextScreen );
		}

		public override Screen Update( TimeSpan time, TimeSpan elapsedTime )
		{
			// While an overlay is up, menu input is not read and m_fParam stays frozen.
			if( overlay != null )
				return base.Update( time, elapsedTime );

			float fElapsed = (float)elapsedTime.TotalSeconds;

			if( MenuRightPressed() )
			{
				// Clamping at 1 means a press at the right edge changes nothing and plays no
				// sound; resetting m_fParam to 0 restarts the fade-in for the new badge.
				int iSel = Math.Min( 1, m_SaveData.iPlayerSelected + 1 );
				if( iSel != m_SaveData.iPlayerSelected )
				{
					PlaySound_SelectChange();
					m_SaveData.iPlayerSelected = iSel;
					m_fParam = 0.0f;
				}
			}
			else if( MenuLeftPressed() )
			{
				int iSel = Math.Max( 0, m_SaveData.iPlayerSelected - 1 );
				if( iSel != m_SaveData.iPlayerSelected )
				{
					PlaySound_SelectChange();
					m_SaveData.iPlayerSelected = iSel;
					m_fParam = 0.0f;
				}
			}
			else if( MenuDownPressed() || MenuUpPressed() )
			{
			}
			else if( MenuSelectPressed() )
			{
				// Negative mode codes start their game straight away and never write a save file.
				if( m_iGame == -1 )
				{
					PlaySound_Accept();
					CaveInGame.GameData.SurvivalGame( m_SaveData.iPlayerSelected );
					return new GameScreen( GameInstance );
				}
				else if (m_iGame == -2)
				{
					PlaySound_Accept();
					CaveInGame.GameData.SurvivalGameCoop( m_SaveData.iPlayerSelected );
					return new GameScreen( GameInstance );
				}
				else if( m_iGame == -3 )
				{
					PlaySound_Accept();
					CaveInGame.GameData.BattleGame( m_SaveData.iPlayerSelected );
					return new BattleGameScreen( GameInstance );
				}

				// For a slot game the selection is written first, and NewGame then Load read that
				// same file back, so the chosen character carries into the game; for example,
				// m_iGame 2 uses "Game2.xml".
				GameData.SaveSaveData( "Game" + string.Format( "{0:D}", m_iGame ) + ".xml", m_SaveData );

				PlaySound_Accept();
				CaveInGame.GameData.NewGame( m_iGame );
				CaveInGame.GameData.Load( "Game" + string.Format( "{0:D}", m_iGame ) + ".xml" );
				// Applied after Load so that it overrides whatever level the file held.
				if( m_bSkipTutorialLevels )
					CaveInGame.GameData.Level = SaveData.FIRST_NONTUTORIAL_LEVEL;
				return new GameScreen( GameInstance );
			}
			else if( MenuBackPressed() )
			{
				PlaySound_Back();
				// The Back target mirrors the mode: survival returns to the single-player menu,
				// co-op and battle to the multiplayer menu, and slots to game selection.
				if( m_iGame == -1 )
					return new SPMenuScreen( GameInstance );
				else if( m_iGame == -2 )
					return new MPMenuScreen( GameInstance );
				else if( m_iGame == -3 )
					return new MPMenuScreen( GameInstance );
				else
					return new GameSelectScreen( GameInstance );
			}

			// m_fParam rises by elapsed seconds and is clamped to 0..1, so each fade-in lasts one
			// second.
			m_fParam = Math.Max( 0.0f, Math.Min( 1.0f, m_fParam + fElapsed ) );

			return base.Update( time, elapsedTime );
		}

		public override void Render()
		{
			IGraphicsDeviceService graphics = (IGraphicsDeviceService)GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
			GraphicsDevice device = graphics.GraphicsDevice;

			base.Render();

			// The base screen draws first; while an overlay is shown, nothing else is drawn.
			if( overlay != null )
				return;

			Font.Begin();
			SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );
			device.RenderState.DepthBufferWriteEnable = false;

			Rectangle r = new Rectangle();
			r.X = 0;
			r.Y = 0;
			r.Width = CaveInGame.FixedDrawingWidth;
			r.Height = CaveInGame.FixedDrawingHeight;

			Font.Draw( FontStyle.CaveDefault, 640, SafeArea.Y, s_strMenu[0], FontFlags.Center );

			for( int i = 0; i < 2; i++ )
			{
				Rectangle rPic = new Rectangle();
				// With i = 0 this gives X = 175 and with i = 1 X = 640, so the two 405-wide badges
				// are separated by a 60-pixel gap.
				rPic.X = 640 + 465 * (i-1);
				rPic.Y = SafeArea.Y + 80;
				rPic.Width = 405;
				rPic.Height = 450;

				// Brightness goes from 172 at m_fParam 0 to 255 at 1; a badge that is not selected
				// is overwritten with a fixed dark gray.
				byte col = (byte)(172.0f + 83 * m_fParam);
				Color color = new Color( col, col, col );
				if( i == m_SaveData.iPlayerSelected )
				{
					Rectangle rPicSel = new Rectangle();
					// The highlight extends 30 pixels on the left and right, 40 above and 20 below
					// the badge.
					rPicSel.X = rPic.X - 30;
					rPicSel.Y = rPic.Y - 40;
					rPicSel.Width = rPic.Width + 60;
					rPicSel.Height = rPic.Height + 60;
					SpriteBatch.Draw( m_texBadgeSel, rPicSel, null, new Color( new Vector4( 1, 1, 1, m_fParam ) ) );
				}
				else
					color = new Color( (byte)0x40, (byte)0x40, (byte)0x40 );

				SpriteBatch.Draw(m_texBadges[i], rPic, new Rectangle( 0,0,512,582), color);
			}

			// Black Bar
			r.Y = 600;
			r.Height = 120;
			SpriteBatch.Draw( m_texBlack, r, null, Color.White );

			// Button hints are laid out right to left from the safe area's right edge: Back text,
			// B icon, OK text, A icon, with each x moved left by the text width or 48 pixels.
			int x = SafeArea.X + SafeArea.Width - 16;
			int y = SafeArea.Y + SafeArea.Height - 32;
			Rectangle r2 = new Rectangle();

			Font.CalcTextRect( FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref r2 );
			x -= (r2.Width);
			Font.Draw( FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left );
			x -= 48;
			
			Font.Draw( FontStyle.Icons, x, y, "B", FontFlags.Left );
			x -= 48;

			Font.CalcTextRect( FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_OK], ref r2 );
			x -= (r2.Width);
			Font.Draw( FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_OK], FontFlags.Left );
			x -= 48;
			
			Font.Draw( FontStyle.Icons, x, y, "A", FontFlags.Left );

			SpriteBatch.End();

			Font.End();

		}

		public override void OnCreateDevice()
		{
			base.OnCreateDevice();
		}
		
		private Texture2D m_texBlack;
		private Texture2D[] m_texBadges = new Texture2D[2];
		private Texture2D m_texBadgeSel;

		private SaveData m_SaveData = new SaveData();

		int m_iGame = 0;
		float m_fParam = 0.0f;

		bool m_bSkipTutorialLevels;

		string[] s_strMenu = { CaveInGame.StringTable[11] };

	}
}
