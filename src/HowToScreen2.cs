/*
 * A how-to slideshow with kNumPanes photo panes followed by one controller-diagram pane, cycling
 * in that order. The first advance comes 5 seconds after entry, later ones every 10 seconds, and
 * pressing select advances at once. Back returns to HelpOptionsScreen. SnapPhoto loads each pane's
 * photo and keeps only the two newest. Render draws them framed above the pane's caption, or draws
 * the controller layout with its labels on the final pane.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CaveIn
{
	public class HowToScreen2 : FrontEndScreen
	{
		/// <summary>
		/// Holds one loaded photo. Its white frame extends 2 pixels past the photo on the left, top
		/// and right, and 10 pixels below it.
		/// </summary>
		private class Photo
		{
			public Texture2D m_Tex;
			public Rectangle m_Rc;
			public Rectangle m_RcFrame;

			public Photo(string str, Rectangle rc)
			{
				m_Tex = CaveInTextureSet.LoadTexture(str);
				m_Rc = rc;
				m_RcFrame = new Rectangle(m_Rc.X-2, m_Rc.Y-2, m_Rc.Width+4, m_Rc.Height+12);
			}
		}
		private const int fMenuStartY = 450;
		private const int fMenuSpacing = 40;
		private const int kNumPanes = 8;

		private Texture2D m_texCtrl	= null;
		private Texture2D m_texFrame	= null;

		/// <summary>
		/// Index 1 is the title, indexes 2 to 9 are the captions for panes 0 to 7, and indexes 10
		/// to 13 label the controller pane.
		/// </summary>
		private string[] s_strMenu = 
		{ 
            CaveInGame.StringTable[40], 
            CaveInGame.StringTable[6], 
            CaveInGame.StringTable[41], 
            CaveInGame.StringTable[42],
            CaveInGame.StringTable[43],
            CaveInGame.StringTable[44],
            CaveInGame.StringTable[45],
            CaveInGame.StringTable[46],
            CaveInGame.StringTable[92],
            CaveInGame.StringTable[95],
            CaveInGame.StringTable[47],
            CaveInGame.StringTable[48],
            CaveInGame.StringTable[49],
            CaveInGame.StringTable[50],
		};
		float m_fFlash = 0.0f;
		/// <summary>
		/// Seconds until the next pane. It starts at 5, and each later pane lasts 10.
		/// </summary>
		float m_fPaneTimer = 5.0f;
		/// <summary>
		/// Both counters start at -1 so that the first SnapPhoto, called on entry, brings them to
		/// 0.
		/// </summary>
		int m_iPhoto = -1;
		int m_iCurrentPane = -1;

		List<Photo> m_Photos = new List<Photo>();

		public HowToScreen2(Game game) : base(game)
		{ 
		}

		public override void OnEnterScreen(Screen prevScreen)
		{
			m_texCtrl = CaveInTextureSet.LoadTexture("UI\\Controller\\con_front_ortho2");
			m_texFrame = CaveInTextureSet.LoadTexture("UI\\White");
			SnapPhoto();
			base.OnEnterScreen(prevScreen);
		}

		public override void OnExitScreen(Screen nextScreen)
		{
			base.OnExitScreen(nextScreen);
		}

		/// <summary>
		/// Both counters wrap from 8 back to 0, so they stay equal. Pane 8 is the controller pane
		/// and loads no photo. For example, pane 0 loads "How01" and pane 7 loads "How08".
		/// </summary>
		private void SnapPhoto()
		{
			int ix = 334;
			int iy = SafeArea.Y+70;
			Rectangle rc = new Rectangle(ix, iy, 612, 356);
			m_iPhoto++;
			m_iCurrentPane++;
			if (m_iCurrentPane > kNumPanes)
				m_iCurrentPane = 0;
			if (m_iPhoto > kNumPanes)
				m_iPhoto = 0;
			if (m_iCurrentPane < kNumPanes)
				m_Photos.Add(new Photo(string.Format("UI\\FrontEnd\\HowTo\\How{0:D2}", m_iPhoto+1), rc));
			// Only the two newest photos are kept. Every photo shares one rectangle, so the newer
			// one is drawn over the older.
			while (m_Photos.Count > 2)
				m_Photos.RemoveAt(0);
		}

		public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
		{
			if (overlay != null)
				return base.Update(time, elapsedTime);

			float fElapsed = (float)elapsedTime.TotalSeconds;

			if (MenuBackPressed())
				return new HelpOptionsScreen(GameInstance);

			// Select zeroes the timer, so the pane advances in this same frame.
			if (MenuSelectPressed())
				m_fPaneTimer = 0;

			m_fPaneTimer -= fElapsed;
			if (m_fPaneTimer <= 0)
			{
				m_fFlash = 1;
				m_fPaneTimer = 10.0f;
				SnapPhoto();
			}
			if (m_fFlash > 0)
				m_fFlash -= fElapsed;

			return base.Update(time, elapsedTime);
		}

		public override void Render()
		{
			IGraphicsDeviceService graphics = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
			GraphicsDevice device = graphics.GraphicsDevice;
						
			base.Render();
			
			Font.Begin();
			SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
			
			device.RenderState.DepthBufferWriteEnable = false;

			// Photos are hidden on the controller pane.
			if (m_iCurrentPane < kNumPanes)
			{
				DrawPhotos();
			}

			Font.Draw(FontStyle.CaveDefault, 640, SafeArea.Y + 4, s_strMenu[1], FontFlags.Center);
			if (m_iCurrentPane < kNumPanes)
			{
				Font.DrawWrap(FontStyle.CaveDefaultSm, 640, (SafeArea.Y + SafeArea.Height)-15-100, SafeArea.Width, 100, s_strMenu[2+m_iCurrentPane], Color.White.ToVector4(), FontFlags.Center);
			}
			if (m_iCurrentPane == kNumPanes)
			{
				int yOffset = 130;
				Rectangle rc = new Rectangle();
				rc.Width = 512;
				rc.Height = 512;
				// Centres the 512-pixel diagram across the fixed drawing width.
				rc.X = (CaveInGame.FixedDrawingWidth>>1)-(rc.Width>>1);
				rc.Y = -30+yOffset;

				SpriteBatch.Draw(m_texCtrl, rc, null, Color.White);

				Font.Draw(FontStyle.Adventure16, 465, 170+yOffset, s_strMenu[10], FontFlags.Right);
				Font.Draw(FontStyle.Adventure16, 810, 170+yOffset, s_strMenu[11], FontFlags.Left);
				Font.Draw(FontStyle.Adventure16, 640, 170+yOffset+165, s_strMenu[12], FontFlags.Center);
				Font.DrawWrap(FontStyle.Adventure16, 810, 170+yOffset+fMenuSpacing, 200, 200, s_strMenu[13], Vector4.One, FontFlags.Left);
			}

			// Built right to left: the back text and its "B" icon, then string 83 and its "A"
			// icon, each 48 pixels further left.
			int iXPos = (SafeArea.X + SafeArea.Width) - 16;
			int iYPos = (SafeArea.Y + SafeArea.Height) - 32;
			Rectangle rcTemp = new Rectangle();
			Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rcTemp);
			iXPos -= rcTemp.Width;
			Font.Draw(FontStyle.Adventure16, iXPos, iYPos, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
			iXPos -= 48;
			Font.Draw(FontStyle.Icons, iXPos, iYPos, "B", FontFlags.Left);
			iXPos -= 48;
			Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[83], ref rcTemp);
			iXPos -= rcTemp.Width;
			Font.Draw(FontStyle.Adventure16, iXPos, iYPos, CaveInGame.StringTable[83], FontFlags.Left);
			iXPos -= 48;
			Font.Draw(FontStyle.Icons, iXPos, iYPos, "A", FontFlags.Left);
		
			SpriteBatch.End();
			Font.End();
		}
		private void DrawPhotos()
		{
			foreach (Photo photo in m_Photos)
			{
				SpriteBatch.Draw(m_texFrame, photo.m_RcFrame, null, Color.White);
				SpriteBatch.Draw(photo.m_Tex, photo.m_Rc, null, Color.White);
			}
		}

		public override void OnCreateDevice()
		{
			base.OnCreateDevice();
		}
	}
}
