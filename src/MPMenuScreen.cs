/*
 * Presents the four-entry multiplayer menu and keeps it locked until a second controller is
 * assigned. Entering from the main menu copies the player-one pad index to player two. Update
 * treats equal indices as meaning no second player yet: it watches every pad for Start and for
 * Back, and once a different pad is chosen it enables player-two input and accepts Up, Down and
 * Select. Render greys the entries and shows the Start hint until then, and pulses rock markers
 * beside the selected entry. While an overlay is set, both Update and Render defer to the base
 * screen.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
  public class MPMenuScreen : TitleScreen
  {
    //--------------------------------------------------------------------------------
    const int fMenuStartY = 420;
    /// <summary>
    /// Rows are 40 pixels apart starting at y 420, so row 2 is drawn at 500.
    /// </summary>
    const int fMenuSpacing = 40;
    const int iMenuItems = 4;
    //--------------------------------------------------------------------------------

    Texture2D m_texCrumble;

    Texture2D m_texRock;
    /// <summary>
    /// The entry order must match the switch cases in Update and the iMenuItems count.
    /// </summary>
    string[] s_strMenu = new string[]{ CaveInGame.StringTable[149],
			CaveInGame.StringTable[148],
      CaveInGame.StringTable[156],
      CaveInGame.StringTable[58]};
    

    /// <summary>
    /// Stays within 0 to iMenuItems - 1, because Update clamps each step. m_fParam is a phase in
    /// radians that advances one full turn per second and sizes the rock markers.
    /// </summary>
    int m_iChoice = 0;
    float m_fParam = 0f;

    //--------------------------------------------------------------------------------
    public MPMenuScreen(Game game)
      : base(game)
    {
      SetMuted(true);
    }

    //--------------------------------------------------------------------------------
    public override void OnEnterScreen(Screen prevScreen)
    {
      m_texCrumble = CaveInTextureSet.LoadTexture(@"Sprites\Crumble");
      m_texRock = CaveInTextureSet.LoadTexture(@"UI\rock_grey");

      base.OnEnterScreen(prevScreen);

      // if we just entered from the main menu,
      // make the p2 controller the same as p1 by default.
      if (prevScreen is MainMenuScreen)
        SetActivePlayer2Index(GetActivePlayerIndex());
    }

    //--------------------------------------------------------------------------------
    public override void OnExitScreen(Screen nextScreen)
    {
      // Player-two input is switched off on leaving; Update turns it back on every frame while the
      // indices differ.
      EnablePlayer2Input(false);
      base.OnExitScreen(nextScreen);
    }

    //--------------------------------------------------------------------------------
    public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
    {
      float dt = (float)elapsedTime.TotalSeconds;

      bool startAssigned = false;
      // Equal indices mean no second pad has pressed Start yet.
      if (GetActivePlayer2Index() != GetActivePlayerIndex())
      {
        // inactive until start pressed            
        startAssigned = true;
        EnablePlayer2Input(true);
      }

      // While a message overlay is shown, menu input and the marker animation pause and only the
      // base update runs.
      if (overlay != null)
      {
        return base.Update(time, elapsedTime);
      }

      int iNewChoice = m_iChoice;


      // Adding 2π per second and subtracting 2π on overflow keeps the phase at or below 2π; a dt
      // of 0.5 adds π.
      m_fParam += 2.0f * (float)Math.PI * dt;
      while (m_fParam > 2.0f * (float)Math.PI)
        m_fParam -= 2.0f * (float)Math.PI;

      
      // Pads are polled from One to Four, so the lowest index wins if several press Start on the
      // same frame. Picking the player-one pad leaves the indices equal, so that press does not
      // unlock the menu.
      if ( !startAssigned )
      {
        // get the index of the gamepad who pressed start
        if (XInputHelper.GamePads[PlayerIndex.One].StartPressed)
        {
         SetActivePlayer2Index(PlayerIndex.One);
        }
        else if (XInputHelper.GamePads[PlayerIndex.Two].StartPressed)
        {
          SetActivePlayer2Index(PlayerIndex.Two);
        }
        else if (XInputHelper.GamePads[PlayerIndex.Three].StartPressed)
        {
          SetActivePlayer2Index(PlayerIndex.Three);
        }
        else if (XInputHelper.GamePads[PlayerIndex.Four].StartPressed)
        {
          SetActivePlayer2Index(PlayerIndex.Four);
        }


        if (GetActivePlayer2Index() != GetActivePlayerIndex())
        {
          startAssigned = true;
        }

        // Back is the only other input accepted before a second pad is assigned.
        if (MenuBackPressed())
        {
          PlaySound_Back();
          return new MainMenuScreen(GameInstance);
        }
      }
      else
      {


        if (MenuRightPressed() || MenuLeftPressed())
        {
          // do nothing!
        }
        else if (MenuDownPressed())
        {
          // The selection is clamped rather than wrapped: Down on the last entry stays at 3.
          iNewChoice = Math.Min(iMenuItems - 1, m_iChoice + 1);
        }
        else if (MenuUpPressed())
        {
          iNewChoice = Math.Max(0, m_iChoice - 1);
        }
        else if (MenuSelectPressed() && startAssigned)
        {
          // Each case returns at once, skipping the selection-change sound. The two
          // character-select entries pass -2 and -3, where the single-player menu passes -1.
          PlaySound_Accept();
		      switch (m_iChoice)
		      {					
		      case 0:	return new CharacterSelectScreen(GameInstance, -2);
		      case 1:	return new CharacterSelectScreen(GameInstance, -3);
		      case 2:	return new BattleScoreScreen(GameInstance);
		      case 3:	return new TopScoreScreen(GameInstance);
		      }        
        }
        else if (MenuBackPressed())
        {
          PlaySound_Back();
          return new MainMenuScreen(GameInstance);
        }
      }

      // The sound plays only on an actual move, so Up on the first entry is silent.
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
      // Render repeats Update's index comparison rather than sharing its local, so both decide
      // unlocking by the same test.
      bool startAssigned = false;

      // get the graphics device
      IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
      GraphicsDevice device = graphicsDevice.GraphicsDevice;

      base.Render();

      // base.Render draws first, so the menu text lands on top. With an overlay set, nothing of
      // the menu is drawn over the base output.
      if (overlay != null)
        return;



      if (GetActivePlayer2Index() != GetActivePlayerIndex())
      {
        startAssigned = true;
      }

      Font.Begin();

      SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      device.RenderState.DepthBufferWriteEnable = false;

      for (int i = 0; i < iMenuItems; ++i)
      {
        // Entries are centred at x 640, drawn white once a second pad is assigned and dark grey at
        // 0.25 before that.
        Font.Draw(FontStyle.CaveDefaultGrey24,
          640,
          fMenuStartY + fMenuSpacing*i,
          s_strMenu[i],
          startAssigned ? Vector4.One : new Vector4(0.25f,0.25f,0.25f,1f),
          FontFlags.Center);
      }


      Rectangle rc = new Rectangle();
      Font.CalcTextRect(FontStyle.CaveDefaultGrey24,
        s_strMenu[m_iChoice],
        ref rc);

      // The marker size swings between 28 and 44 pixels: 44 at phase 0, 36 at π/2 and 28 at π.
      int rockSize = (int)(Math.Cos(m_fParam) * 8 + 36);

      int halfSize = rockSize / 2;
      // Each marker sits 15 pixels outside the selected text and is centred on its row height. For
      // text 200 wide with size 36, the left marker starts at 640 - 100 - 15 - 36 = 489.
      Rectangle rcL = new Rectangle(640 - rc.Width / 2 - 15 - rockSize, fMenuStartY + fMenuSpacing * m_iChoice + (rc.Height / 2) - halfSize, rockSize, rockSize);
      Rectangle rcR = new Rectangle(640 + rc.Width / 2 + 15, fMenuStartY + fMenuSpacing * m_iChoice + (rc.Height / 2) - halfSize, rockSize, rockSize);

      SpriteBatch.Draw(m_texRock, rcL, Color.White);
      SpriteBatch.Draw(m_texRock, rcR,Color.White);



      // The hint row is laid out right to left from 16 pixels inside the safe area's right edge.
      // Each label is followed by its icon 48 pixels further left.
      int x = SafeArea.Width + SafeArea.X - 16;
      int y = SafeArea.Height + SafeArea.Y - 32;

      Rectangle rcText = new Rectangle();
      Font.CalcTextRect(FontStyle.Adventure16,
        CaveInGame.StringTable[StringTable.MENU_BACK],
        ref rcText);
      x -= rcText.Width;
      Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
      x -= 48;
      Font.Draw(FontStyle.Icons, x, y, "B", FontFlags.Left);


      // Before a second pad is assigned, the hint shows the Start prompt; afterwards it shows the
      // OK prompt.
      if (GetActivePlayer2Index() == GetActivePlayerIndex())
      {
        x -= 48;
        Font.CalcTextRect(FontStyle.Adventure16,
          CaveInGame.StringTable[166],
          ref rcText);
        x -= rcText.Width;
        Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[166], FontFlags.Left);
        x -= 48;
        Font.Draw(FontStyle.Icons, x, y, "S", FontFlags.Left);     
      }
      else
      {
        x -= 48;
        Font.CalcTextRect(FontStyle.Adventure16,
          CaveInGame.StringTable[StringTable.MENU_OK],
          ref rcText);
        x -= rcText.Width;
        Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_OK], FontFlags.Left);

        x -= 48;
        Font.Draw(FontStyle.Icons, x, y, "A", FontFlags.Left);
      }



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
