/*
 * Shows a modal message over a parent screen. Each constructor registers the overlay through the
 * parent's SetOverlay, and Select, Start or Back clears that overlay to dismiss it. While shown,
 * it makes its owner's pad the active player index and restores the previous index on exit. The
 * owner defaults to the pad active at construction. Render draws the wrapped message, a fixed
 * prompt below it and two pulsing rock markers beside the prompt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;

namespace CaveIn
{
  public class MessageOverlay : Screen
  {
    //--------------------------------------------------------------------------------
    private const int kMenuSpacing = 50;

    //--------------------------------------------------------------------------------
    Screen m_Parent = null;
    /// <summary>
    /// Textures are loaded in OnEnterScreen, so Render depends on entry having run first.
    /// </summary>
    Texture2D m_texBkg = null;
    Texture2D m_texRock = null;
    float m_fParam = 0.0f;
    string m_message;
    /// <summary>
    /// Holds the index that was active before entry, so OnExitScreen can put it back after the
    /// owner's index replaces it.
    /// </summary>
    PlayerIndex prevPlayerIndex;
    PlayerIndex ownerPlayerIndex;



    //--------------------------------------------------------------------------------
    public MessageOverlay(Game game, Screen parent, string message) : base(game)
    {
      m_Parent = parent;
      m_Parent.SetOverlay(this);
      m_message = message;
      // Without an explicit owner, whichever pad is active at construction becomes the owner.
      ownerPlayerIndex = GetActivePlayerIndex();
    }

    //--------------------------------------------------------------------------------
    public MessageOverlay( Game game, Screen parent, string message, PlayerIndex owner) : base(game)
    {
      ownerPlayerIndex = owner;
      m_Parent = parent;
      m_message = message;
      m_Parent.SetOverlay(this);
    }


    //--------------------------------------------------------------------------------
    public override void OnEnterScreen(Screen prevScreen)
    {
      m_texBkg = CaveInTextureSet.LoadTexture(@"UI\black" );
      m_texRock = CaveInTextureSet.LoadTexture(@"UI\rock_grey" );

      base.OnEnterScreen(prevScreen);
      
      // save off player index
      prevPlayerIndex = GetActivePlayerIndex();      
      SetActivePlayerIndex(ownerPlayerIndex);
    }

    //--------------------------------------------------------------------------------
    public override void OnExitScreen(Screen nextScreen)
    {
			// restore player index.
      SetActivePlayerIndex( prevPlayerIndex );
      base.OnExitScreen(nextScreen);
    }

		//--------------------------------------------------------------------------------
		public override void OnCreateDevice()
		{
			base.OnCreateDevice();
		}

    //--------------------------------------------------------------------------------
    public override Screen Update(TimeSpan time,TimeSpan elapsedTime)
    {
      float dt = (float)elapsedTime.TotalSeconds;

      // Every dismissal path just clears the parent's overlay; this frame still finishes with
      // base.Update.
      if (MenuSelectPressed() || MenuStartPressed())
      {
        m_Parent.SetOverlay(null);
      }
      else if (MenuBackPressed())
      {
        m_Parent.SetOverlay(null);
      }


      // The phase advances one full turn per second and is wrapped so it never exceeds 2π.
      m_fParam += 2.0f * (float)Math.PI * dt;
      while (m_fParam > 2.0f * (float)Math.PI)
        m_fParam -= 2.0f * (float)Math.PI;


      return base.Update(time, elapsedTime);
    }

    //--------------------------------------------------------------------------------
    public override void Render()
    {
      // get the graphics device
      IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
      GraphicsDevice device = graphicsDevice.GraphicsDevice;

      device.RenderState.DepthBufferWriteEnable = false;
      device.RenderState.AlphaBlendEnable = false;

      SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

      Font.Begin();

      // The message is wrapped to the safe-area width and centred at x 640, y 300; the prompt sits
      // 130 pixels lower.
      Font.DrawWrap(FontStyle.CaveDefault, 
        640,
        300, 
        SafeArea.Width, 
        100,
        m_message,
        Vector4.One,
        FontFlags.Center);

      Font.Draw(FontStyle.CaveDefaultGrey24,
        640,
        300 + 130,
        CaveInGame.StringTable[90],
        FontFlags.Center);

      Rectangle rc = new Rectangle();
      Font.CalcTextRect(FontStyle.CaveDefaultGrey24,
        CaveInGame.StringTable[90],
        ref rc);

      // The markers pulse between 28 and 44 pixels and flank the prompt 15 pixels outside its
      // text, centred on its height.
      int rockSize = (int)(Math.Cos(m_fParam) * 8 + 36);

      int halfSize = rockSize / 2;
      Rectangle rcL = new Rectangle(640 - rc.Width / 2 - 15 - rockSize, 300 + 130 + (rc.Height / 2) - halfSize, rockSize, rockSize);
      Rectangle rcR = new Rectangle(640 + rc.Width / 2 + 15, 300 + 130 + (rc.Height / 2) - halfSize, rockSize, rockSize);

      SpriteBatch.Draw(m_texRock, rcL,Color.White);
      SpriteBatch.Draw(m_texRock, rcR,Color.White);


      SpriteBatch.End();
      Font.End();

      // base.Render runs last here, after the overlay's own sprite and font batches have ended.
      base.Render();

    }
  }
}
