/*
 * Shows a ten-second continue countdown over a small lit cave scene with the player's miner, then
 * two seconds of black before falling back to the main menu. Update drives the shared timers:
 * timeLeft shrinks the light radius and ends the scene, blackTime ends the screen, and the menu
 * picks continue or exit. Render reads the same values, lights the scene with a temporary light,
 * fills a cube shadow map from the first light in Light.Lights, then draws the scene, text and a
 * pulsing rock cursor. OnEnterScreen must run before Render, because it makes the cave, the
 * renderer and the shadow targets that Render uses.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Graphics;

using SkinnedModel;

namespace CaveIn
{
   public class GameOverScreen : Screen
   {
      /// <summary>
      /// Countdown in seconds; once it reaches zero, Render switches to a plain black screen.
      /// </summary>
      private float timeLeft = 10.0f;
      private float radius = 300.0f;
      /// <summary>
      /// Seconds of black shown after the countdown before Update returns to the main menu.
      /// </summary>
      private float blackTime = 2.0f;

      private CaveData m_caveData;
      private CaveShape m_caveShape;
      private EntityRenderer m_entityRenderer;
      private Texture2D m_texBkg;
      private Texture2D m_texRock;

      /// <summary>
      /// Phase of the cursor pulse, advancing one full turn per second.
      /// </summary>
      private float m_fParam;
      /// <summary>
      /// Selected menu entry, kept in 0..1: 0 continues and 1 exits.
      /// </summary>
      private int m_iChoice;
      /// <summary>
      /// Phase of the light flicker, advancing three turns per second.
      /// </summary>
      private float flux;
      private float animTime;
      private RenderTargetCube shadowRenderTarget;
      private DepthStencilBuffer shadowDepthStencilBuffer;
      private TextureCube shadowmap;
      /// <summary>
      /// Read from the string table when the screen object is built. Entries 0 and 1 are the title
      /// and a fixed line; entries 2 and 3 are the selectable items, indexed by 2 plus m_iChoice.
      /// </summary>
      string[] s_strMenu = new string[]{
      CaveInGame.StringTable[29],
      CaveInGame.StringTable[30],
      CaveInGame.StringTable[18],
      CaveInGame.StringTable[19]
      };

      /// <summary>
      /// construct the screen
      /// </summary>
      /// <param name="game">game object ref</param>
      public GameOverScreen(Game game)
         : base(game)
      {

      }

      /// <summary>
      /// create the graphicsdevice dependent resources
      /// </summary>
      internal void InitShadowMaps()
      {
         IGraphicsDeviceService graphicsService = GameInstance.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
         GraphicsDevice g = graphicsService.GraphicsDevice;
         // The targets of an earlier call are released before new ones are made.
         if (shadowRenderTarget != null)
         {
            shadowRenderTarget.Dispose();
            shadowDepthStencilBuffer.Dispose();
         }
         // The cube target and the depth buffer share the edge length shadowMapSize, so the depth
         // buffer fits every face during the shadow pass. The Single format holds one float per
         // texel.
         shadowRenderTarget = new RenderTargetCube(g, CaveInGame.shadowMapSize, false, SurfaceFormat.Single,
           DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents);
         shadowDepthStencilBuffer = new DepthStencilBuffer(g, CaveInGame.shadowMapSize, CaveInGame.shadowMapSize,
            DepthFormat.Depth24Stencil8);
      }

      /// <summary>
      /// create the graphicsdevice dependent resources
      /// </summary>
      public override void OnCreateDevice()
      {
         InitShadowMaps();
         base.OnCreateDevice();
      }

      public override void OnEnterScreen(Screen prevScreen)
      {
         m_texBkg = CaveInTextureSet.LoadTexture("UI\\black");
         m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");

         m_caveData = new CaveData();
         // The game-over map gives the scene its own CaveData, separate from the one held in
         // GameData.
         m_caveData.Load("Maps/GameOver.txt", false);
         m_caveShape = new CaveShape(GameInstance, m_caveData);
         m_entityRenderer = new EntityRenderer(GameInstance);


         InitShadowMaps();
         base.OnEnterScreen(prevScreen);
      }

      public override void OnExitScreen(Screen nextScreen)
      {
         if (m_caveShape != null)
         {
            m_caveShape.Dispose();
            m_caveShape = null;
         }
         // Entry makes the shadow targets again.
         shadowRenderTarget.Dispose();
         shadowDepthStencilBuffer.Dispose();
         base.OnExitScreen(nextScreen);
      }

      /// <summary>
      /// update the screen
      /// </summary>
      /// <param name="time">time</param>
      /// <param name="elapsedTime">elapsed time</param>
      /// <returns>screen transition, null if none</returns>
      public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
      {
         float elapsedSeconds = (float)elapsedTime.TotalSeconds;

         // timeLeft keeps falling past zero, and only then does blackTime start to fall.
         timeLeft -= elapsedSeconds;
         if (timeLeft <= 0.0f)
         {
            blackTime -= elapsedSeconds;
         }

         flux += MathHelper.Pi * elapsedSeconds * 6.0f;
         while (flux > MathHelper.TwoPi)
         {
            flux -= MathHelper.TwoPi;
         }

         animTime += MathHelper.Pi * elapsedSeconds * 1.0f;
         while (animTime > MathHelper.TwoPi)
         {
            animTime -= MathHelper.TwoPi;
         }
         // Radius falls linearly from 300 with ten seconds left to 100 at zero, plus a flicker of
         // up to 10 either way. Example: at 5 seconds it is 200 plus or minus 10. Under one second
         // it is also scaled by timeLeft, so at 0.5 seconds it is about 55.
         radius = 100.0f + 200.0f * (timeLeft / 10.0f);
         radius += (float)Math.Cos(flux) * 10.0f;
         if (timeLeft < 1.0f)
         {
            radius = radius * timeLeft;
         }

        // A left or right press takes this frame's input branch and does nothing, so in that frame
        // it can neither select nor let the black timeout end the screen.
        if (MenuRightPressed() || MenuLeftPressed())
        {
        }
       else if (MenuDownPressed()) { m_iChoice = Math.Min(2-1, m_iChoice+1); }
       else if (MenuUpPressed())   { m_iChoice = Math.Max(0, m_iChoice-1); }
       else if (MenuSelectPressed() || MenuStartPressed())
       {
          switch (m_iChoice)
          {
             case 0:     // continue
               CaveInGame.GameData.ContinueGame();
               return new GameScreen(GameInstance); 
          
             case 1:     // exit
               return new MainMenuScreen(GameInstance); 
          }
       }
       else if (blackTime <= 0.0f)
       {
          // The timeout is checked only on frames without menu input.
          return new MainMenuScreen(GameInstance);
       } 

         m_fParam = m_fParam + ((float)(Math.PI * 2.0f) * elapsedSeconds);
         while (m_fParam > Math.PI * 2.0f)
            m_fParam = m_fParam - ((float)(Math.PI * 2.0f));

         return base.Update(time, elapsedTime);
      }

      /// <summary>
      /// render the screen
      /// </summary>
      public override void Render()
      {
         IGraphicsDeviceService graphicsService = GameInstance.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
         GraphicsDevice g = graphicsService.GraphicsDevice;
         Viewport vp = g.Viewport;


         // After the countdown, only the black texture is drawn over the fixed drawing area; the
         // scene, light and shadows are skipped.
         if (timeLeft <= 0.0f)
         {
            Rectangle backRect = new Rectangle();
            backRect.X = 0;
            backRect.Y = 0;
            backRect.Width = CaveInGame.FixedDrawingWidth;
            backRect.Height = CaveInGame.FixedDrawingHeight;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            SpriteBatch.Draw(m_texBkg, backRect, null, Color.White);

            SpriteBatch.End();

            return;
         }


         // The camera is pinned to fixed points each frame, with its min and max positions pushed
         // out to plus or minus 9999.
         CaveInGame.Camera.LookAt = new Vector3(432, 64, 216);
         CaveInGame.Camera.ViewPositionMin = new Vector3(-9999.0f, -9999.0f, -9999.0f);
         CaveInGame.Camera.ViewPositionMax = new Vector3(9999.0f, 9999.0f, 9999.0f);
         CaveInGame.Camera.ViewPosition = new Vector3(432f, 200f, 432f);    // hack

         EntityDesc ed = new EntityDesc();
         // A fresh light is centred on the camera target, added to the world here and removed
         // after the scene is drawn. Under one second left its ambient fades with timeLeft; at
         // half a second it is grey 0.5.
         Light l = new Light(ed);
         l.Color = Color.White;
         if (timeLeft < 1.0f)
            l.AmbientColor = new Color(new Vector3(timeLeft, timeLeft, timeLeft));
         else
            l.AmbientColor = Color.White;
         l.Radius = radius;
         l.Transform.Position = CaveInGame.Camera.LookAt;

         l.OnAddToWorld();


         EntityDesc ed_miner = new EntityDesc();
         // ContentManager caches loads by name, so only the first call reads the model from disk.
         Model miner_mesh = CaveInGame.ContentManager.Load<Model>(CaveInGame.Settings.MediaPath + "Models/Miner");

         // Look up the bone animation data.
         SkinningData skinningData = miner_mesh.Tag as SkinningData;
         if (skinningData == null)
            throw new InvalidOperationException("This model does not contain a SkinningData tag.");

         // Create an animation player, and start decoding an animation clip.
         AnimationPlayer player = new AnimationPlayer(skinningData);
         player.AnimationSpeed = 2.0d;

         AnimationClip clip = skinningData.AnimationClips["Idle"];
         if (player.CurrentClip != clip)
         {
            player.StartClip(clip, true);
         }

         Transform t_miner = new Transform();
         Matrix minerWorld;
         t_miner.Position = new Vector3(432f, 32.0f, 288f);
         t_miner.Scale = new Vector3(0.333f, 0.333f, 0.333f);
         t_miner.PreRotate(-MathHelper.PiOver2, 0, 0);
         minerWorld = t_miner.Matrix;
         player.AnimationSpeed = 0.5;
         player.Update(new TimeSpan(0L), true, minerWorld);
         Matrix[] bones = player.GetSkinTransforms();
      
         // PlayerSelected 0 draws the Player1 miner, and any other value draws Player2.
         m_entityRenderer.AddRenderTask((CaveInGame.GameData.PlayerSelected==0)?RenderTypes.Player1:RenderTypes.Player2, ed_miner, bones);


         // OnExitScreen disposes the shadow targets, so they are made again here if Render runs
         // after it.
         if (shadowDepthStencilBuffer.IsDisposed)
         {
            InitShadowMaps();
         }

            // shadows
            g.RenderState.AlphaTestEnable = false;
            g.RenderState.AlphaBlendEnable = false;
            g.RenderState.DepthBufferEnable = true;
            g.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
            g.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            g.RenderState.DepthBufferWriteEnable = true;

            // Shadows come from the first light in Light.Lights. With no lights the cube pass is
            // skipped, and shadowmap keeps whatever texture it held before, or null.
            if (Light.Lights.Count > 0)
            {
               // The current render target and depth buffer are saved so that the screen pass can
               // restore them after the six faces.
               RenderTarget2D origRT = g.GetRenderTarget(0) as RenderTarget2D;
               DepthStencilBuffer origDB = g.DepthStencilBuffer;
               g.DepthStencilBuffer = shadowDepthStencilBuffer;

               vp.X = 0;
               vp.Y = 0;
               vp.Width = CaveInGame.shadowMapSize;
               vp.Height = CaveInGame.shadowMapSize;
               g.Viewport = vp;

               // A 90-degree field of view with a square aspect makes each face cover one sixth of
               // the view around the light, out to 600 units.
               Matrix proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, 1.0f, 600.0f);
               Matrix view = Matrix.Identity;
               Vector3 forward = Vector3.Zero, up = Vector3.Zero;

               for (CubeMapFace face = CubeMapFace.PositiveX; face <= CubeMapFace.NegativeZ; ++face)
               {
                  switch (face)
                  {
                     case CubeMapFace.PositiveX:
                        forward = Vector3.UnitX;
                        up = new Vector3(0.0f, 1.0f, 0.0f);
                        break;

                     case CubeMapFace.NegativeX:
                        forward = -Vector3.UnitX;
                        up = new Vector3(0.0f, 1.0f, 0.0f);
                        break;

                     case CubeMapFace.PositiveZ:
                        forward = Vector3.UnitZ;
                        up = new Vector3(0.0f, 1.0f, 0.0f);
                        break;

                     case CubeMapFace.NegativeZ:
                        forward = -Vector3.UnitZ;
                        up = new Vector3(0.0f, 1.0f, 0.0f);
                        break;

                     case CubeMapFace.PositiveY:
                        forward = Vector3.UnitY;
                        up = new Vector3(0.0f, 0.0f, -1.0f);
                        break;

                     case CubeMapFace.NegativeY:
                        forward = -Vector3.UnitY;
                        up = new Vector3(0.0f, 0.0f, 1.0f);
                        break;
                  }

                  view = Matrix.CreateLookAt(Light.Lights[0].Transform.Position, Light.Lights[0].Transform.Position + forward, up);
                  // In XNA's row-vector layout, row 1 holds how world X feeds each view axis and
                  // row 3 how world Z does. The X faces therefore mirror world Z and the other
                  // four mirror world X; M41 is the view-space x offset.
                  view.M41 *= -1.0f;
                        if (face == CubeMapFace.PositiveX || face == CubeMapFace.NegativeX)
                        {
                           view.M31 *= -1.0f;
                           view.M32 *= -1.0f;
                           view.M33 *= -1.0f;
                           view.M34 *= -1.0f;
                        }
                        else if (face == CubeMapFace.PositiveZ ||
                                 face == CubeMapFace.PositiveY ||
                                 face == CubeMapFace.NegativeZ ||
                                 face == CubeMapFace.NegativeY)
                        {
                           view.M11 *= -1.0f;
                           view.M12 *= -1.0f;
                           view.M13 *= -1.0f;
                           view.M14 *= -1.0f;
                        }

                     // The target is unbound before the next face is bound, and the viewport is
                     // set again for that face.
                     g.SetRenderTarget(0, null);
                     g.SetRenderTarget(0, shadowRenderTarget, face);
                     g.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

                     vp.X = 0;
                     vp.Y = 0;
                     vp.Width = CaveInGame.shadowMapSize;
                     vp.Height = CaveInGame.shadowMapSize;
                     g.Viewport = vp;

                     m_caveShape.RenderShadow(view, proj, Light.Lights[0].Radius);
                     m_entityRenderer.RenderShadows(view, proj, Light.Lights[0].Radius);
               }
               g.DepthStencilBuffer = origDB;
               g.SetRenderTarget(0, origRT);
               shadowmap = shadowRenderTarget.GetTexture();
            }

            // set viewport to screen
            vp.X = 0;
            vp.Y = 0;
            vp.Width = CaveInGame.FixedDrawingWidth;
            vp.Height = CaveInGame.FixedDrawingHeight;
            g.Viewport = vp;

            g.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            m_caveShape.Render(shadowmap);
            m_entityRenderer.Render(shadowmap);
            // The temporary light leaves the world once the scene is drawn, so it is not carried
            // into the next frame, which makes a new one.
            l.OnRemoveFromWorld();

            g.RenderState.DepthBufferWriteEnable = false;
            g.RenderState.AlphaBlendEnable = false;
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Font.Begin();
            Font.Draw(FontStyle.CaveDefault64, CaveInGame.FixedDrawingWidth / 2, 130, s_strMenu[0], FontFlags.Center);
            // The countdown is truncated to whole seconds and padded to two digits, so 7.6 seconds
            // shows as 07.
            Font.Draw(FontStyle.CaveDefault64, CaveInGame.FixedDrawingWidth / 2, 250, String.Format("{0:D2}", (int)timeLeft), FontFlags.Center);
            Font.Draw(FontStyle.CaveDefaultGrey24, CaveInGame.FixedDrawingWidth / 2, 400, s_strMenu[1], FontFlags.Center);
            Font.Draw(FontStyle.CaveDefaultGrey24, CaveInGame.FixedDrawingWidth / 2, 460, s_strMenu[2], FontFlags.Center);
            Font.Draw(FontStyle.CaveDefaultGrey24, CaveInGame.FixedDrawingWidth / 2, 520, s_strMenu[3], FontFlags.Center);

            // determine cursor pos
            Rectangle r = new Rectangle();
            Font.CalcTextRect(FontStyle.CaveDefaultGrey24, s_strMenu[2 + m_iChoice], ref r);
            // The cursor pulses between 28 and 44 pixels as m_fParam turns.
            int cursorSize = (int)(Math.Cos(m_fParam) * 8 + 36);
            int halfSize = cursorSize / 2;
            // Each rock sits 15 pixels outside the chosen entry's text and is centred on its line.
            // Example: choice 1 with text height 24 and cursor size 36 puts the top at 460 + 60 +
            // 12 - 18 = 514.
            Rectangle leftCursor = new Rectangle(CaveInGame.FixedDrawingWidth / 2 - r.Width / 2 - 15 - cursorSize, 460 + (60 * m_iChoice) + r.Height / 2 - (halfSize), cursorSize, cursorSize);
            Rectangle rightCursor = new Rectangle(CaveInGame.FixedDrawingWidth / 2 + r.Width / 2 + 15, 460 + (60 * m_iChoice) + r.Height / 2 - (halfSize), cursorSize, cursorSize);

            SpriteBatch.Draw(m_texRock, leftCursor, Color.White);
            SpriteBatch.Draw(m_texRock, rightCursor, Color.White);

            SpriteBatch.End();
            Font.End();

            base.Render();
       }
   }
}
