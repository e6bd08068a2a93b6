/*
 * Runs the battle play screen: entering it builds the render helpers and textures, registers
 * handlers for game events, and starts the game unless the screen re-enters itself. Each Update
 * advances the shared game data unless the miner dialog is up. It fades the title, HUD and dialog,
 * keeps a moving-average frame rate, and returns a score screen when play is over or a menu screen
 * after an exit request. Render draws a six-face depth cube from the first light when shadows are
 * on, then the 3D scene using that map, then the 2D title, HUD, minimap, combo and play-time
 * overlay. The event handlers set the countdown, title, combo and dialog fields that Update and
 * Render read.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace CaveIn 
{
    public class BattleGameScreen : Screen
    {
        

        /// <summary>
        /// OnDebugMessage trims only while the count exceeds this and adds afterwards, so the list
        /// can hold six entries: 6 entries trim to 5, then the add brings it back to 6.
        /// </summary>
        const int kMaxDebugStrings = 5;
        List<string> DebugStringList = new List<string>();

        /// <summary>
        /// Replaced by OnMapLoaded. Render calls it without a null check, so OnMapLoaded must run
        /// before the first frame; OnCreateDevice calls it for that reason.
        /// </summary>
        CaveShape cave = null;
        EntityRenderer renderer = null;
        Billboards billboards = null;
        SpecialFX sfx = null;
        Particles particles = null;

        bool bShowHUD = true;
        bool bDialogEnabled = true;

        bool bExit = false;

      
        /// <summary>
        /// Seconds the countdown or winner title stays up; while it is above zero the title fades
        /// in and the HUD fades out.
        /// </summary>
        float fTitleTime = 0;
        float fTitleAlpha = 0;
        float fHUDAlpha = 0;
        bool bMinerDialog = false;
        float fMinerDialogAlpha = 0;

        /// <summary>
        /// Index order matters to RenderHUD and RenderMiniMap: 0 stone (walls and collapses), 1
        /// pit, 2 floor, 3 rock thrower, 4 save, 5 extra life, 6 dynamite; the list grows past its
        /// initial capacity.
        /// </summary>
        List<Texture2D> textureCaveMini = new List<Texture2D>(2);
		List<Texture2D> textureRockMini = new List<Texture2D>(8);
		List<Texture2D> textureRockLG = new List<Texture2D>(8);
		/// <summary>
		/// Indexed by an entity's iParam4, clamped to 2: 0 red player, 1 blue player, 2 miner. Each
		/// is a sheet of 16x16 cells.
		/// </summary>
		List<Texture2D> texturePlayerMini = new List<Texture2D>(2);

		Texture2D texturePlayer1Icon;
		Texture2D textureBracket;
		Texture2D textureWalkie;

		/// <summary>
		/// Set to 3 seconds by OnComboInfo and counted down in Update. RenderCombo draws only while
		/// it is positive and fades over its final second.
		/// </summary>
		float fComboShowTimer = 0;
		int nComboCount = 0;

		string strComboInfo;
		List<Texture2D> textureCombos = new List<Texture2D>(4);

        /// <summary>
        /// fpsTracker holds recent frame durations capped at 1 second, and fpsTotal is their sum;
        /// fps is the sample count divided by that sum.
        /// </summary>
        float deltaFPSTime = 0;
        float fps = 0;
        float fpsTotal = 0;
        List<float> fpsTracker = new List<float>();

        /// <summary>
        /// Wraps between 0 and 1 second. The minimap shows miner frame 0 in the first half and
        /// frame 1 in the second.
        /// </summary>
        float animForMini = 0;

        Texture2D texReady;
        Texture2D texFight;
        Texture2D texWinner;

        /// <summary>
        /// Title state: OnMapLoaded sets 2, which draws nothing; each CountDown event lowers it to
        /// 1 (Ready) and then 0 (Fight); OnPlayEnded sets -1 (Winner).
        /// </summary>
        int nCountDown = 1;

		/// <summary>
		/// Created by InitShadowMaps. shadowmap is read back from the cube target after each shadow
		/// pass and is null when no pass runs.
		/// </summary>
		RenderTargetCube       shadowRenderTarget = null;
		DepthStencilBuffer     shadowDepthStencilBuffer = null;
		TextureCube            shadowmap = null;
		public TextureCube ShadowMap { get { return shadowmap; } }

        public BattleGameScreen( Game game ) : base( game ) { }

       public void ExitGame() 
        {
          bExit = true;
        }

        /// <summary>
        /// Builds a single-float cube target and a depth buffer, both shadowMapSize on a side,
        /// matching the viewport the shadow pass sets. Called from InitScreen, and from Render
        /// whenever the depth buffer is found disposed.
        /// </summary>
        internal void InitShadowMaps() 
        {
          IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
          GraphicsDevice graphicsDevice = graphicsService.GraphicsDevice;

          // The targets of an earlier call are released before new ones are made.
          if ( shadowRenderTarget != null )
          {
            shadowRenderTarget.Dispose();
            shadowDepthStencilBuffer.Dispose();
          }
          shadowRenderTarget     = new RenderTargetCube( graphicsDevice, CaveInGame.shadowMapSize, false, SurfaceFormat.Single, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents );
          shadowDepthStencilBuffer = new DepthStencilBuffer( graphicsDevice, CaveInGame.shadowMapSize, CaveInGame.shadowMapSize, DepthFormat.Depth24Stencil8 );
        }

        /// <summary>
        /// Runs InitScreen, then OnMapLoaded with no event, so the cave shape exists before
        /// anything renders.
        /// </summary>
        public override void OnCreateDevice() 
        {
          InitScreen();
          OnMapLoaded( null );
          base.OnCreateDevice();
        }

        /// <summary>
        /// Called from both OnCreateDevice and OnEnterScreen, and each call creates fresh renderer,
        /// particle, effect and billboard objects. Each texture list is cleared before loading, so
        /// repeated calls keep the indices the draw code relies on.
        /// </summary>
        private void InitScreen()  
        {
          renderer = new EntityRenderer( game );
          particles = new Particles( game );
          sfx = new SpecialFX( game, particles );
          billboards = new Billboards( game );

          texturePlayer1Icon = CaveInTextureSet.LoadTexture( CaveInTexture.Player1 );
          textureBracket = CaveInTextureSet.LoadTexture( CaveInTexture.Bracket );
          textureWalkie = CaveInTextureSet.LoadTexture( "UI/FrontEnd/WalkieTalkie" );
          texReady = CaveInTextureSet.LoadTexture( "UI/Ready" );
          texFight = CaveInTextureSet.LoadTexture( "UI/Fight" );
          texWinner = CaveInTextureSet.LoadTexture( "UI/Winner" );

          textureCaveMini.Clear();
		  textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Stone ) );
		  textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Pit ) );
		  textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Floor ) );
		  textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.RockThrower ) );
		  textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Save ) );
		  textureCaveMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.ExtraLife ) );
          // Both branches fill index 6, so the HUD and minimap draw whichever dynamite icon the
          // mode picks.
          if (CaveInGame.GameData.IsNotStoryMode())
          {
              textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/DynamiteStick"));
          }
          else
          {
              textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/Dynamite"));
          }

          textureRockMini.Clear();
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Blue ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Red ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Green ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Purple ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Yellow ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Orange ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Cyan ) );
		  textureRockMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Grey ) );

          textureRockLG.Clear();
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Blue_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Red_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Green_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Purple_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Yellow_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Orange_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Cyan_LG ) );
		  textureRockLG.Add( CaveInTextureSet.LoadTexture( CaveInTexture.Rock_Grey_LG ) );

		  texturePlayerMini.Clear();
		  texturePlayerMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.PlayerRedAnim ) );
		  texturePlayerMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.PlayerBlueAnim ) );
		  texturePlayerMini.Add( CaveInTextureSet.LoadTexture( CaveInTexture.MinerAnim ) );

		  textureCombos.Clear();
		  textureCombos.Add( CaveInTextureSet.LoadTexture( "UI/Ok" ) );
		  textureCombos.Add( CaveInTextureSet.LoadTexture( "UI/Good" ) );
		  textureCombos.Add( CaveInTextureSet.LoadTexture( "UI/Awesome" ) );
          textureCombos.Add(CaveInTextureSet.LoadTexture("UI/Combo"));

          InitShadowMaps();
        }

        public override void OnEnterScreen( Screen prevScreen ) 
        {
          InitScreen();

          // RestartRequested is routed to OnPlayEnded too, so a restart clears the dialog and may
          // show the winner title.
          CaveInGame.GameData.RegisterEvent( "StartMapLoad", new EventHandler( OnStartMapLoad ) );
          CaveInGame.GameData.RegisterEvent( "MapLoaded", new EventHandler( OnMapLoaded ) );

          CaveInGame.GameData.RegisterEvent( "RestartRequested", new EventHandler( OnPlayEnded ) );

          CaveInGame.GameData.RegisterEvent( "PlayStarted", new EventHandler( OnPlayStarted ) );
          CaveInGame.GameData.RegisterEvent( "PlayEnded", new EventHandler( OnPlayEnded ) );

          CaveInGame.GameData.RegisterEvent( "ExitGame", new EventHandler( OnExitGame ) );

          CaveInGame.GameData.RegisterEvent( "AddBillboard", new EventHandler( OnAddBillboard ) );
          CaveInGame.GameData.RegisterEvent( "RemoveBillboard", new EventHandler( OnRemoveBillboard ) );

          CaveInGame.GameData.RegisterEvent( "Combo", new EventHandler( OnComboInfo ) );

          CaveInGame.GameData.RegisterEvent( "DebugMessage", new EventHandler( OnDebugMessage ) );
          CaveInGame.GameData.RegisterEvent( "CountDown", new EventHandler( OnCountDown ) );

          sfx.StartFX();

          // StartGame runs only when arriving from another screen; re-entering from this same
          // screen keeps the current game.
          if ( prevScreen != this ) 
          {
            CaveInGame.GameData.StartGame();
          }
          base.OnEnterScreen( prevScreen );
        }

        public override void OnExitScreen( Screen nextScreen ) 
        {
          CaveInGame.GameData.UnregisterEvent( "StartMapLoad", new EventHandler( OnStartMapLoad ) );
          CaveInGame.GameData.UnregisterEvent( "MapLoaded", new EventHandler( OnMapLoaded ) );

          CaveInGame.GameData.UnregisterEvent( "RestartRequested", new EventHandler( OnPlayEnded ) );

          CaveInGame.GameData.UnregisterEvent( "PlayStarted", new EventHandler( OnPlayStarted ) );
          CaveInGame.GameData.UnregisterEvent( "PlayEnded", new EventHandler( OnPlayEnded ) );

          CaveInGame.GameData.UnregisterEvent( "ExitGame", new EventHandler( OnExitGame ) );

          CaveInGame.GameData.UnregisterEvent( "AddBillboard", new EventHandler( OnAddBillboard ) );
          CaveInGame.GameData.UnregisterEvent( "RemoveBillboard", new EventHandler( OnRemoveBillboard ) );

          CaveInGame.GameData.UnregisterEvent( "Combo", new EventHandler( OnComboInfo ) );

          CaveInGame.GameData.UnregisterEvent( "DebugMessage", new EventHandler( OnDebugMessage ) );
          CaveInGame.GameData.UnregisterEvent("CountDown", new EventHandler(OnCountDown));

          sfx.StopFX();

          base.OnExitScreen( nextScreen );
        }
        /// <summary>
        /// Checks the exit request first, so a pending exit returns the menu screen before any game
        /// update runs.
        /// </summary>
        public override Screen Update( TimeSpan time, TimeSpan elapsedTime ) 
        {
          if ( bExit ) 
          {
            return new MPMenuScreen( GameInstance );
          }

          float elapsedTimeF = (float)elapsedTime.TotalSeconds;

          // A zero step freezes the renderer, particles, billboards, combo timer, mini animation
          // and frame-rate samples. The title, HUD and dialog fades and the effects update read
          // elapsedTime directly, so they keep moving while paused.
          if ( CaveInGame.GameData.Paused || ( bDialogEnabled && fMinerDialogAlpha > 0 ) ) 
          {
            elapsedTimeF = 0;
          }

          if ( !bMinerDialog ) 
          {
            // Game data is not advanced while the miner dialog is requested, even before its alpha
            // rises.
            bool bOver = CaveInGame.GameData.Update( time, elapsedTime );
            if ( bOver ) 
            {
              return new BattleScoreScreen( GameInstance );
            }
          }

          if ( elapsedTimeF > 0 ) 
          {
            // Trimming to ten before adding keeps at most eleven samples. For example, eleven
            // 0.016 s frames total 0.176 s, giving an fps of 62.5.
            while ( fpsTracker.Count > 10 ) 
            {
              fpsTotal -= fpsTracker[0];
              fpsTracker.RemoveAt( 0 );
            }

            // The stored sample and the total both take the value capped at 1 second, so the
            // total stays the sum of the samples.
            fpsTracker.Add( Math.Min( elapsedTimeF, 1.0f ) );
            fpsTotal+=Math.Min( elapsedTimeF, 1.0f );

            if ( fpsTotal > 0 ) 
            {
              fps = fpsTracker.Count / fpsTotal;
            }
            deltaFPSTime += elapsedTimeF;
            if ( deltaFPSTime > 1.0f ) 
            {
              deltaFPSTime -= 1.0f;
            }
          }

          animForMini += elapsedTimeF;
          if ( animForMini > 1.0f ) 
          {
            animForMini -= 1.0f;
          }

          if ( fComboShowTimer > 0 ) 
          {
            fComboShowTimer -= elapsedTimeF;
          }

          // With a 2-second title the alpha reaches 1 after one second and holds. Once the time
          // runs out it falls back to 0 over another second.
          if ( fTitleTime > 0 ) 
          {
            fTitleTime -= (float)elapsedTime.TotalSeconds;
            fTitleAlpha = Math.Min( fTitleAlpha + (float)elapsedTime.TotalSeconds, 1.0f );
          } 
          else 
          {
            fTitleAlpha = Math.Max( fTitleAlpha - (float)elapsedTime.TotalSeconds, 0 );
          }

          // The HUD fades out while a title is showing and fades back in at 1 per second
          // afterwards.
          if ( bShowHUD && fTitleTime <= 0 ) 
          {
            fHUDAlpha = Math.Min( fHUDAlpha + (float)elapsedTime.TotalSeconds, 1.0f );
          } 
          else 
          {
            fHUDAlpha = Math.Max( fHUDAlpha - (float)elapsedTime.TotalSeconds, 0 );
          }

          // The dialog fades four times faster, taking a quarter of a second each way. Its alpha
          // also gates the time freeze above.
          if (bMinerDialog)
          {
            fMinerDialogAlpha = Math.Min(fMinerDialogAlpha + (float)elapsedTime.TotalSeconds * 4, 1.0f);
          } 
          else 
          {
            fMinerDialogAlpha = Math.Max(fMinerDialogAlpha - (float)elapsedTime.TotalSeconds * 4, 0);
          }

          renderer.Update( elapsedTimeF );
          particles.Update( elapsedTimeF );
          sfx.Update( (float)elapsedTime.TotalSeconds );
          billboards.Update( elapsedTimeF );

          // Input is read only when no overlay is open. Start opens the game menu, and Select
          // dismisses the miner dialog.
          if ( overlay == null ) 
          {
            if ( MenuStartPressed() ) 
            {
              new GameMenu( GameInstance, this );
            } 
            else if ( MenuSelectPressed() )
            {
                bMinerDialog = false;
            }
          }
          return base.Update( time, elapsedTime );
        }

        /// <summary>
        /// A disposed depth buffer is the signal to rebuild the shadow resources before they are
        /// used below.
        /// </summary>
        public override void Render() 
        {
          if ( shadowDepthStencilBuffer.IsDisposed ) 
          {
            InitShadowMaps();
          }
         
          // Each entity is given the renderer before either pass, so both the shadow pass and the
          // main pass below draw through it.
          foreach ( Entity e in CaveInGame.GameData.EntityList ) 
          {
            e.Render( renderer );
          }

          IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
          GraphicsDevice graphicsDevice = graphicsService.GraphicsDevice;
          Viewport oldViewport = graphicsDevice.Viewport;

          graphicsDevice.RenderState.AlphaTestEnable = false;
          graphicsDevice.RenderState.AlphaBlendEnable = false;
          graphicsDevice.RenderState.DepthBufferEnable = true;

          graphicsDevice.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
          graphicsDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

          graphicsDevice.RenderState.DepthBufferWriteEnable = true;

          // Only the first light casts shadows. With shadows off or no lights, shadowmap becomes
          // null and the scene renders without it.
          if ( CaveInGame.Settings.ShadowsEnabled && Light.Lights.Count > 0)
          {
              // The current target and depth buffer are saved so the main pass can restore them
              // after the cube faces are drawn.
              RenderTarget2D oldTarget = graphicsDevice.GetRenderTarget(0) as RenderTarget2D;
              DepthStencilBuffer oldDepthBuffer = graphicsDevice.DepthStencilBuffer;

              graphicsDevice.DepthStencilBuffer = shadowDepthStencilBuffer;
              Viewport v = oldViewport;
              v.X = 0;
              v.Y = 0;
              v.Width = CaveInGame.shadowMapSize;
              v.Height = CaveInGame.shadowMapSize;
              graphicsDevice.Viewport = v;

              // A 90-degree field of view with aspect 1 covers exactly one cube face, from 1 to
              // 600 units away.
              Matrix proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, 1.0f, 600.0f);
              Matrix view = Matrix.Identity;
              Vector3 forwardVector = Vector3.Zero;
              Vector3 upVector = Vector3.Zero;

              // Relies on the enum running from PositiveX through NegativeZ, so the loop visits
              // all six faces.
              for (CubeMapFace faceType = CubeMapFace.PositiveX; faceType <= CubeMapFace.NegativeZ; ++faceType)
              {

                  // The Y faces use a Z up vector because the look-at up vector cannot be parallel
                  // to the forward direction.
                  switch (faceType)
                  {
                      case CubeMapFace.PositiveX:
                          forwardVector = Vector3.UnitX; //PositiveX
                          upVector = new Vector3(0, 1, 0);
                          break;
                      case CubeMapFace.NegativeX:
                          forwardVector = -Vector3.UnitX; //NegativeX
                          upVector = new Vector3(0, 1, 0);
                          break;
                      case CubeMapFace.PositiveZ:
                          forwardVector = Vector3.UnitZ; //PositiveZ
                          upVector = new Vector3(0, 1, 0);
                          break;
                      case CubeMapFace.NegativeZ:
                          forwardVector = -Vector3.UnitZ; //NegativeZ
                          upVector = new Vector3(0, 1, 0);
                          break;
                      case CubeMapFace.PositiveY:
                          forwardVector = Vector3.UnitY; //PositiveY
                          upVector = new Vector3(0, 0, -1);
                          break;
                      case CubeMapFace.NegativeY:
                          forwardVector = -Vector3.UnitY; //NegativeY
                          upVector = new Vector3(0, 0, 1);
                          break;
                      default:
                          break;
                  }

                  view = Matrix.CreateLookAt(Light.Lights[0].Transform.Position,
                      Light.Lights[0].Transform.Position + forwardVector,
                      upVector);

                  // After the look-at matrix is built, M41 is always negated. The third row is
                  // then negated for the X faces, and the first row for the other four.
                  view.M41 = view.M41 * -1;

                  switch (faceType)
                  {
                      case CubeMapFace.PositiveX:
                      case CubeMapFace.NegativeX:
                          view.M31 = view.M31 * -1;
                          view.M32 = view.M32 * -1;
                          view.M33 = view.M33 * -1;
                          view.M34 = view.M34 * -1;
                          break;
                      case CubeMapFace.PositiveY:
                      case CubeMapFace.NegativeY:
                      case CubeMapFace.PositiveZ:
                      case CubeMapFace.NegativeZ:
                          view.M11 = view.M11 * -1;
                          view.M12 = view.M12 * -1;
                          view.M13 = view.M13 * -1;
                          view.M14 = view.M14 * -1;
                          break;
                      default:
                          break;
                  }

                  // The target is unbound before the next face is bound.
                  graphicsDevice.SetRenderTarget(0, null);
                  graphicsDevice.SetRenderTarget(0, shadowRenderTarget, faceType);
                  // In the single-float target, white clears to the largest value, so texels no
                  // caster covers read as far away.
                  graphicsDevice.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

                  // The square viewport is set again after binding the face.
                  v.X = 0;
                  v.Y = 0;
                  v.Width = CaveInGame.shadowMapSize;
                  v.Height = CaveInGame.shadowMapSize;
                  graphicsDevice.Viewport = v;

                  // The cave and entity casters are drawn with the light's radius.
                  cave.RenderShadow(view, proj, Light.Lights[0].Radius);
                  renderer.RenderShadows(view, proj, Light.Lights[0].Radius);
              }

              // The original depth buffer and target are restored before the texture is read and
              // the main pass draws.
              graphicsDevice.DepthStencilBuffer = oldDepthBuffer;
              graphicsDevice.SetRenderTarget(0, oldTarget);

              shadowmap = shadowRenderTarget.GetTexture();
          }
          else
          {
              shadowmap = null;
          }
      
          // The main pass draws at the fixed drawing size, passing the cube map, or null, to the
          // cave and entity renderers.
          graphicsDevice.Clear( ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0 );

          Viewport fullViewPort = oldViewport;
          fullViewPort.X = 0;
          fullViewPort.Y = 0;
          fullViewPort.Width = CaveInGame.FixedDrawingWidth;
          fullViewPort.Height = CaveInGame.FixedDrawingHeight;
          graphicsDevice.Viewport = fullViewPort;

          cave.Render(shadowmap);
          renderer.Render(shadowmap);
          particles.Render();
          renderer.RenderIndicators();
          billboards.Render();

          // While paused, the 2D overlay is skipped and only the base screen's rendering follows.
          if ( CaveInGame.GameData.Paused ) 
          {
            base.Render();
            return;
          }

          graphicsDevice.RenderState.DepthBufferWriteEnable = false;
          graphicsDevice.RenderState.AlphaBlendEnable = false;

          // RenderMiniMap ends and restarts this batch. It leaves a plain alpha-blend batch open,
          // so the End below still pairs with this Begin.
          SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );
          Font.Begin();
          RenderTitle( fTitleAlpha );
          RenderHUD( fHUDAlpha );
          RenderCombo(fHUDAlpha);
          // The play time dims as the miner dialog fades in.
          RenderPlayTime(fHUDAlpha * (1.0f - fMinerDialogAlpha));
          if ( CaveInGame.Settings.FPSEnabled ) 
          {
            Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y + SafeArea.Height - 16, string.Format("FPS: {0:F2}", fps), FontFlags.Left);
          }
          SpriteBatch.End();
          Font.End();
          base.Render();
        }

        /// <summary>
        /// Dynamite icons run right to left from 360 pixels inside the safe area, 18 pixels apart.
        /// With three sticks they sit at 360, 342 and 324.
        /// </summary>
        internal void RenderHUD( float fAlpha ) 
        {
          if ( fAlpha <= 0 )
          {
            return;
          }
    
          Vector4 color = new Vector4(1,1,1, fAlpha);

		  for ( int i = 0; i < CaveInGame.GameData.NumDynamite; i++ ) 
		  {
			  SpriteBatch.Draw( textureCaveMini[6], new Rectangle( SafeArea.X + 360 - ( i * 18 ), SafeArea.Y + 8, 16, 16 ), new Color( color ) );
		  }

		  RenderMiniMap( fAlpha );
        }
   
        /// <summary>
        /// Tiles are 8 pixels, and the map is centered on the safe area. For example, a safe area
        /// at x 64 with width 1152 and a 20-tile cave gives 640 - 80 = 560.
        /// </summary>
        internal void RenderMiniMap( float fAlpha ) 
        {
            int tileSize = 8;

			int x = CaveInGame.GameData.CaveData.CaveSizeX;
			int z = CaveInGame.GameData.CaveData.CaveSizeZ;

			int minimapX = (SafeArea.X + (SafeArea.Width >> 1)) - ( ( tileSize * x ) >> 1 );
            int minimapY = SafeArea.Y;

            Rectangle tileRect = new Rectangle( 0, 0, tileSize, tileSize );

            Vector4 color = new Vector4(1,1,1, fAlpha );
            Color newColor = new Color( color );

            // The caller's batch is ended so the tiles can use a texture-sorted batch.
            SpriteBatch.End();
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);
	
	        for ( int i = 0; i < x; i++ ) 
	        {
		        for ( int j = 0; j < z; j++ ) 
		        {
					CaveTile t = CaveInGame.GameData.CaveData.GetTile( i, j );
					tileRect.X = minimapX + ( i * tileSize );
					tileRect.Y = minimapY + ( j * tileSize );

              // Only the type bits decide the icon. A pit flagged no-fall draws as floor, and
              // types not listed draw nothing.
              switch (t.flags & CaveTiles.TypeMask)
              {
                  case CaveTiles.Flat:
                      {
                          SpriteBatch.Draw(textureCaveMini[2], tileRect, null, newColor, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
                      }
                      break;
                  case CaveTiles.Pit:
                      {
                          if ((t.flags & CaveTiles.Flag_NoFall) != 0)
                          {
                              SpriteBatch.Draw(textureCaveMini[2], tileRect, null, newColor, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
                          }
                          else
                          {
                              SpriteBatch.Draw(textureCaveMini[1], tileRect, null, newColor, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
                          }
                      }
                      break;
                  case CaveTiles.Wall:
                  case CaveTiles.Stalactite:
                      {
                          SpriteBatch.Draw(textureCaveMini[0], tileRect, null, newColor, 0.0f, Vector2.Zero, SpriteEffects.None, 1.0f);
                      }
                      break;
              }
            }
          }

          // A separate batch makes entities draw over the tiles, since texture sorting inside one
          // batch could interleave them.
          SpriteBatch.End();
          SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);

	        for ( int i = 0; i < CaveInGame.GameData.EntityList.Count; i++ ) 
	        {
		        Entity e = CaveInGame.GameData.EntityList[i];

		        // World position is turned into fractional tile coordinates. Anything past the
		        // last tile index is skipped: in a 20-wide cave an entity at tileX 19.5 is not
		        // drawn.
		        float tileX = e.Transform.Position.X / CaveData.sizeTile;
		        float tileZ = e.Transform.Position.Z / CaveData.sizeTile;

		        if ( tileX < 0 || tileZ < 0 || tileX > CaveInGame.GameData.CaveData.CaveSizeX - 1 || tileZ > CaveInGame.GameData.CaveData.CaveSizeZ - 1 ) 
		        {
			        continue;
		        }

		        tileRect.X = minimapX + (int)( tileX * tileSize );
		        tileRect.Y = minimapY + (int)( tileZ * tileSize );

		        switch ( e.Desc.type ) 
                {
			        case EntityType.Rock:
			           // Rock colour comes from iParam4, with values above 7 clamped to the grey
			           // icon.
			           int nType = e.Desc.iParam4;
                       if ( nType > 7 )
				       {
					       nType = 7;
				       }
                       SpriteBatch.Draw(textureRockMini[nType], tileRect, null, newColor, 0, Vector2.Zero, SpriteEffects.None, 0f);
                       break;

			        case EntityType.Miner:
				       int nRow = 0;
                       // The facing direction picks the sheet row: -X is row 3, +X row 2, -Z row
                       // 1, and anything else row 0.
                       if (e.DestFaceDir.X < -0.5f) 
					   { 
						   nRow = 3;
					   }
				       else if (e.DestFaceDir.X > 0.5f) 
				       {
						   nRow = 2;
				       }
				       else if (e.DestFaceDir.Z < -0.5f) 
				       {
						   nRow = 1;
				       }
				       else 
				       {
						   nRow = 0;
				       }
                       int nPlyrColor = 0;
                       int nFrame = 0;
				       if (animForMini > 0.5f)
				       {
					       nFrame = 1;
				       }
                       // The source cell is chosen by frame and row. For example, facing +X with
                       // animForMini at 0.7 reads the cell at (16, 32).
                       Rectangle frameRect = new Rectangle(0,0,16,16);
                       frameRect.X = (nFrame * 16);
                       frameRect.Y = (nRow * 16);
				       nPlyrColor = e.Desc.iParam4;
	                   if ( nPlyrColor > 2 )
				       {
					       nPlyrColor = 2;
				       }
                       SpriteBatch.Draw(texturePlayerMini[nPlyrColor], tileRect, frameRect, newColor, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
				       break;
			        case EntityType.Collapse:
				       SpriteBatch.Draw(textureCaveMini[0], tileRect, null, newColor, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
				       break;
			        case EntityType.RockThrower:
				       SpriteBatch.Draw(textureCaveMini[3], tileRect, null, newColor, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
				       break;
			        case EntityType.Save:
				       SpriteBatch.Draw(textureCaveMini[4], tileRect, null, newColor, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
				       break;
			        case EntityType.ExtraLife:
				       SpriteBatch.Draw(textureCaveMini[5], tileRect, null, newColor, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
				       break;
			        case EntityType.Dynamite:
				       SpriteBatch.Draw( textureCaveMini[6], tileRect, null, newColor, 0, Vector2.Zero, SpriteEffects.None, 0.0f);
				       break;
		        }
	        }
	        // A default alpha-blend batch is reopened so the rest of the overlay draws as
	        // RenderHUD's caller expects.
	        SpriteBatch.End();
	        SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );
        }

        /// <summary>
        /// Draws by nCountDown: -1 Winner, 1 Ready, 0 Fight, and nothing for other values such as
        /// the 2 set on map load. The 512-wide images at x 384 are centered on x 640.
        /// </summary>
        internal void RenderTitle( float fAlpha ) 
        {
          if ( fAlpha <= 0 ) 
          {
            return;
          }

          Vector4 color = new Vector4(1,1,1, fAlpha);

  
          switch ( nCountDown ) 
          {
            case -1:
              SpriteBatch.Draw(texWinner, new Rectangle(384, 54, 512, 512), new Color( color ) );
              break;
            case 1:
              SpriteBatch.Draw(texReady, new Rectangle(384, 54, 512, 256), new Color( color ) );
              break;
            case 0:
              SpriteBatch.Draw(texFight, new Rectangle(384, 54, 512, 256), new Color( color ) );
              break;
          }
        }

        /// <summary>
        /// Draws nothing when invisible, or when the timer is stopped and at zero. A timer of 75.42
        /// shows "1:15" centered on x 640, with a small "42" placed 8 pixels past the text's right
        /// half. Float truncation can lower the hundredths by one.
        /// </summary>
        internal void RenderTimer( float fAlpha ) 
        {
          if (fAlpha <= 0 || CaveInGame.GameData.TimerActive == false && CaveInGame.GameData.Timer <= 0)
          {
            return;
          }

          Vector4 color = new Vector4(1,1,1, fAlpha);

          int wholeSeconds = (int)CaveInGame.GameData.Timer;

          int minutes = ( wholeSeconds / 60 );
          int seconds = wholeSeconds % 60;
          int hundredths = (int)( ( CaveInGame.GameData.Timer - wholeSeconds ) * 100 );

          Rectangle rect = new Rectangle();
          if ( minutes > 0 ) 
          {
              // Minutes are shown only when at least one has passed. Otherwise just the two-digit
              // seconds appear.
              string time = string.Format("{0:D}:{1:D2}", minutes, seconds );
              Font.CalcTextRect( FontStyle.CaveDefault, time, ref rect );
              Font.Draw( FontStyle.CaveDefault, 640, SafeArea.Y, time, color, FontFlags.Center );
          } 
          else 
          {
              string time = string.Format("{0:D2}", seconds );
              Font.CalcTextRect( FontStyle.CaveDefault, time, ref rect );
              Font.Draw( FontStyle.CaveDefault, 640, SafeArea.Y, time, color, FontFlags.Center );
          }

          Font.Draw( FontStyle.CaveDefaultSm, 640 + ( rect.Width >> 1 ) + 8, SafeArea.Y + 5, string.Format("{0:D2}", hundredths ), color, FontFlags.Left );
        }

        /// <summary>
        /// Play time is drawn right-aligned 32 pixels inside the safe area's bottom-right corner.
        /// For example, 125.37 seconds shows 02:05:37, and minutes are not capped at 59.
        /// </summary>
        internal void RenderPlayTime( float fAlpha ) 
        {
          if (fAlpha <= 0)
          {
              return;
          }

          Vector4 color = new Vector4(1,1,1, fAlpha);

          int wholeSeconds = (int)CaveInGame.GameData.TotalPlayTime;

          int seconds = wholeSeconds % 60;
          int minutes = ( wholeSeconds / 60 );
          int hundredths = (int)((CaveInGame.GameData.TotalPlayTime - wholeSeconds) * 100);

          int x = SafeArea.X + SafeArea.Width - 32;
          int y = SafeArea.Y + SafeArea.Height - 32;
          Font.Draw( FontStyle.CaveDefaultGrey24, x, y, string.Format("{0:D2}:{1:D2}:{2:D2}", minutes, seconds, hundredths ), color, FontFlags.Right );
        }

        /// <summary>
        /// fScale is fixed at 1, so the image is 256 by 128, sitting on the safe area's bottom
        /// edge.
        /// </summary>
        internal void RenderCombo( float fAlpha ) 
	    {
		    if ( fAlpha <= 0 || fComboShowTimer <= 0 ) 
		    {
			    return;
		    }

		    float fScale = 1;
		    Vector4 color = new Vector4(1,1,1, fAlpha);
		    // Fades only in the last second; with 0.4 seconds left the alpha is multiplied by 0.4.
		    if ( fComboShowTimer < 1.0f ) 
		    {
			    color.W *= ( fComboShowTimer );
		    }

		    int nWidth = (int)( 256 * fScale );
		    int nHeight = (int)( 128 * fScale );
		    // More than 5 uses image 2, exactly 5 image 1, exactly 4 image 0, and 3 or fewer the
		    // generic image 3. Each uses its own x offset.
		    if ( nComboCount > 5 ) 
		    {
                SpriteBatch.Draw(textureCombos[2], new Rectangle(SafeArea.X + 61, SafeArea.Y + SafeArea.Height - nHeight, nWidth, nHeight), new Color( color ) );
		    } 
		    else if ( nComboCount > 4 ) 
		    {
                SpriteBatch.Draw(textureCombos[1], new Rectangle(SafeArea.X + 48, SafeArea.Y + SafeArea.Height - nHeight, nWidth, nHeight), new Color( color ) );
		    } 
		    else if ( nComboCount > 3 ) 
		    {
			    SpriteBatch.Draw( textureCombos[0], new Rectangle( SafeArea.X, SafeArea.Y + SafeArea.Height - nHeight, nWidth, nHeight), new Color( color ) );
		    } 
		    else 
		    {
			    SpriteBatch.Draw( textureCombos[3], new Rectangle( SafeArea.X + 61, SafeArea.Y + SafeArea.Height - nHeight, nWidth, nHeight), new Color( color ) );
		    }

            Font.Draw( FontStyle.Adventure16, SafeArea.X, SafeArea.Y + 64, strComboInfo, color, FontFlags.Left );
	    }

	    /// <summary>
	    /// Param is the combo count and Param2 the number shown after the plus sign. The text
	    /// appears for 3 seconds.
	    /// </summary>
	    private void OnComboInfo( Event e ) 
	    {
		    BasicEventInt3 comboEvent = e as BasicEventInt3;

	    	fComboShowTimer = 3.0f;
		    nComboCount = comboEvent.Param;

		    strComboInfo = string.Format( "{0:D2} {1:S} +{2:D2} {3:S}", nComboCount, CaveInGame.StringTable[ 68 ], comboEvent.Param2, CaveInGame.StringTable[ 69 ] );

		    // The sound thresholds match RenderCombo's image thresholds, and a count of 3 or fewer
		    // plays no cue.
		    if ( comboEvent.Param > 5 ) 
		    {
			    Sound.PlayCue( "UI_Combo_Awesome" );
		    } 
		    else if ( comboEvent.Param > 4 ) 
		    {
			    Sound.PlayCue( "UI_Combo_Good" );
		    } 
		    else if ( comboEvent.Param > 3 ) 
		    {
			    Sound.PlayCue( "UI_Combo_Ok" );
		    }
        }

        private void OnStartMapLoad( Event e )
        {
        }

        /// <summary>
        /// The old cave shape is disposed before a new one is built from the current cave data.
        /// Title, HUD and dialog state are reset for the new map.
        /// </summary>
        private void OnMapLoaded( Event e ) 
        {
          if ( cave != null ) 
          {
            cave.Dispose();
            cave = null;
          }

          cave = new CaveShape( game, CaveInGame.GameData.CaveData );

          fHUDAlpha = 0;
          fMinerDialogAlpha = 0;
          bMinerDialog = false;
          bDialogEnabled = true;
          bShowHUD = true;
          // Starting at 2 makes the first CountDown event show Ready and the second show Fight.
          nCountDown = 2;
          fTitleTime = 0;
        }

        private void OnExitGame( Event e )
        {
            ExitGame();
        }

        private void OnPlayStarted( Event e )
        {
        }

        /// <summary>
        /// Each event shows the title for 2 seconds. The Max keeps the value at 0, so further
        /// events, or one after the winner's -1, show Fight again.
        /// </summary>
        private void OnCountDown( Event e )
        {
            fTitleTime = 2.0f;
            nCountDown = Math.Max( 0, nCountDown - 1 );
            if (nCountDown == 1)
            {
                Sound.PlayCue("UI_Ready");
            }
            else if (nCountDown == 0)
            {
                Sound.PlayCue("UI_Fight");
            }
        }

        /// <summary>
        /// Disabling the dialog also stops its alpha from freezing time in Update. The winner title
        /// only appears when WinningPlayer is not -1, and then stays up for 5 seconds.
        /// </summary>
        private void OnPlayEnded( Event e ) 
        {
          bDialogEnabled = false;
          bMinerDialog = false;
          fMinerDialogAlpha = 0;

          if ( CaveInGame.GameData.WinningPlayer != -1 ) 
          {
              nCountDown = -1;
              fTitleTime = 5.0f;
              Sound.PlayCue("UI_Winner");
          }
        }

        private void OnAddBillboard( Event e )
        {
            // The direct cast throws if the event is not a BasicEventInt. Param is reinterpreted
            // as the billboard type, and the position says where to add it.
            BasicEventInt addEvent = (BasicEventInt)e;
            billboards.AddBillboard( (Billboards.BillboardType) addEvent.Param, addEvent.Position );
        }

        private void OnRemoveBillboard( Event e )
        {
            // Removal uses the same type and position pairing as OnAddBillboard.
            BasicEventInt removeEvent = (BasicEventInt)e;
            billboards.RemoveBillboard( (Billboards.BillboardType) removeEvent.Param, removeEvent.Position );
        }

        private void OnDebugMessage( Event e ) 
        {
            BasicEvent debugEvent = (BasicEvent)e;

            // The oldest messages are dropped first, so the list keeps the most recent ones.
            while ( DebugStringList.Count > kMaxDebugStrings ) 
            {
              DebugStringList.RemoveAt( 0 );
            }

            DebugStringList.Add( debugEvent.Param );
        }

    }
}
