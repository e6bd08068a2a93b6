/*
 * Presents the three-entry single-player menu and turns pad input into the next screen to show.
 * Update moves a clamped selection with Up and Down, plays a sound on each change, and returns a
 * new screen on Select or Back. While an overlay is set, it runs only the base update. Render
 * draws the entries centred, pulses rock markers beside the selected entry and lays out the OK and
 * Back hints in the lower right of the safe area.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
  public class SPMenuScreen : TitleScreen
  {
    //--------------------------------------------------------------------------------
    const int fMenuStartY = 420;
    /// <summary>
    /// Rows are 40 pixels apart starting at y 420, so the third entry is drawn at 500.
    /// </summary>
    const int fMenuSpacing = 40;
    const int iMenuItems = 3;
    //--------------------------------------------------------------------------------

    Texture2D m_texCrumble;

    Texture2D m_texRock;
    /// <summary>
    /// The entry order is tied to the switch in Update: index 0 opens PlayerStorageScreen, 1 the
    /// character select and 2 the top scores.
    /// </summary>
    string[] s_strMenu = new string[]{ CaveInGame.StringTable[4],
			CaveInGame.StringTable[5],
			CaveInGame.StringTable[58]};

    int m_iChoice = 0;
    /// <summary>
    /// Marker pulse phase in radians, advanced one full turn per second.
    /// </summary>
    float m_fParam = 0f;

    //--------------------------------------------------------------------------------
    public SPMenuScreen( Game game ) 
      : base( game )
    {
      SetMuted(true);
    }

    //--------------------------------------------------------------------------------
    public override void OnEnterScreen( Screen prevScreen )
    {
      m_texCrumble = CaveInTextureSet.LoadTexture(@"Sprites\Crumble" );
      m_texRock = CaveInTextureSet.LoadTexture(@"UI\rock_grey" );
      base.OnEnterScreen( prevScreen );
    }

    //--------------------------------------------------------------------------------
    public override void OnExitScreen( Screen nextScreen )
    {
      base.OnExitScreen( nextScreen );
    }

    //--------------------------------------------------------------------------------
    public override Screen Update( TimeSpan time, TimeSpan elapsedTime )
    {   
      // While an overlay is up, input and animation are skipped, so after it is dismissed the menu
      // resumes with the same selection and phase.
      if (overlay != null)
      {
        return base.Update(time, elapsedTime);
      }

      float dt = (float)elapsedTime.TotalSeconds;

      int iNewChoice = m_iChoice;
      

      m_fParam += 2.0f * (float)Math.PI * dt;
      while (m_fParam > 2.0f * (float)Math.PI)
        m_fParam -= 2.0f * (float)Math.PI;

      // Left and Right are checked first, so a frame holding either never reaches the Up, Down,
      // Select or Back checks.
      if (MenuRightPressed() || MenuLeftPressed())
      {
        // do nothing!
      }
      else if (MenuDownPressed())
      {  
        // The selection is clamped, not wrapped: Down on the last entry stays at 2, and Up on the
        // first stays at 0.
        iNewChoice = Math.Min(iMenuItems-1, m_iChoice + 1);
      }
      else if (MenuUpPressed())
      {
        iNewChoice = Math.Max(0, m_iChoice - 1);
      }
      else if (MenuSelectPressed())
      {
        // Each case returns at once, skipping the change sound and base.Update.
        // CharacterSelectScreen receives -1 from this menu.
        PlaySound_Accept();
		switch (m_iChoice)
		{					
		case 0:	return new PlayerStorageScreen(GameInstance);
		case 1:	return new CharacterSelectScreen(GameInstance, -1);
		case 2:	return new TopScoreScreen(GameInstance);
		}        
      }
      else if (MenuBackPressed())
      {
        PlaySound_Back();
        return new MainMenuScreen(GameInstance);
      }


      // Only an actual move plays the sound, so pushing past either end is silent.
      if (m_iChoice != iNewChoice)
      {
        PlaySound_SelectChange();
        m_iChoice = iNewChoice;
      }

      return base.Update(time, elapsedTime);
    }

    //--------------------------------------------------------------------------------
    public override void Render()
    {
      // get the graphics device
      IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
      GraphicsDevice device = graphicsDevice.GraphicsDevice;

      // The base screen renders first and the menu draws over it, unless an overlay is showing.
      base.Render();

      if (overlay != null)
        return;
      Font.Begin();

      SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      device.RenderState.DepthBufferWriteEnable = false;

      for (int i = 0; i < iMenuItems; ++i)
      {
        Font.Draw(FontStyle.CaveDefaultGrey24,
          640,
          fMenuStartY + fMenuSpacing*i,
          s_strMenu[i],
          FontFlags.Center);
      }

      Rectangle rc = new Rectangle();
      Font.CalcTextRect(FontStyle.CaveDefaultGrey24,
        s_strMenu[m_iChoice],
        ref rc);

      // The size swings between 28 and 44 pixels. At phase π/2 it is 36, and the half-size of 18
      // centres the marker on the row's text height.
      int rockSize = (int)(Math.Cos(m_fParam) * 8 + 36);

      int halfSize = rockSize / 2;
      // Markers sit 15 pixels beyond each side of the selected text. For text 160 wide with size
      // 36, the left marker spans x 509 to 545 and the right one starts at 735.
      Rectangle rcL = new Rectangle(640 - rc.Width / 2 - 15 - rockSize, fMenuStartY + fMenuSpacing * m_iChoice + (rc.Height / 2) - halfSize, rockSize, rockSize);
      Rectangle rcR = new Rectangle(640 + rc.Width / 2 + 15, fMenuStartY + fMenuSpacing * m_iChoice + (rc.Height / 2) - halfSize, rockSize, rockSize);


      SpriteBatch.Draw(m_texRock, rcL, Color.White);
      SpriteBatch.Draw(m_texRock, rcR,Color.White);
      
      // Hints are placed right to left. Start 16 pixels inside the safe area's right edge,
      // subtract each label's width, then step 48 pixels left for its icon and another 48 before
      // the next label.
      int x = SafeArea.Width + SafeArea.X - 16;
      int y = SafeArea.Height + SafeArea.Y - 32;

      Rectangle rcText = new Rectangle();
      Font.CalcTextRect(FontStyle.Adventure16,
        CaveInGame.StringTable[StringTable.MENU_BACK],
        ref rcText);
      x -= rcText.Width;
      Font.Draw( FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
      x -= 48;
      Font.Draw( FontStyle.Icons, x, y, "B", FontFlags.Left);

      x -= 48;
      Font.CalcTextRect(FontStyle.Adventure16,
        CaveInGame.StringTable[StringTable.MENU_OK],
        ref rcText);
      x -= rcText.Width;
      Font.Draw( FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_OK], FontFlags.Left);


      x -= 48;
      Font.Draw( FontStyle.Icons, x, y, "A", FontFlags.Left);



      SpriteBatch.End();
      Font.End();
    }


    //--------------------------------------------------------------------------------
		public override void OnCreateDevice()
		{
			base.OnCreateDevice();
		}
  }
}
