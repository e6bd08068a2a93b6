/*
 * Runs one play session: each frame, Update advances the shared game data, the world effects and
 * the fade timers, then returns the screen to show next. Render draws a cube shadow map from the
 * first light, then the cave and entities, then the 2D HUD, mini-map, title, timer, combo and
 * radio dialog. Game events arrive through handlers registered in OnEnterScreen and unregistered
 * in OnExitScreen. These handlers only set fields such as dialog text, exit flags and combo data,
 * which Update and Render read later. InitScreen must have run and a cave must be built before
 * Render, because Render uses the shadow buffers and the cave shape directly.
 */
#region Using Statements

using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using SkinnedModel;

#endregion

namespace CaveIn
{
	/// <summary>
	/// This screen implements the actual game logic.
	/// </summary>
	public class GameScreen : Screen
	{
		/// <summary>
		/// OnDebugMessage trims the list to this count before adding, so the list holds at most six
		/// strings.
		/// </summary>
		private const int kMaxDebugStrings = 5;

		private CaveShape cave;
        private EntityRenderer renderer;
		private Billboards billboards;
		private SpecialFX sfx;
		private Particles particles;

		/// <summary>
		/// Holds the last frame times, each clamped to one second. fpsTotal is kept equal to their
		/// sum, so the average never needs a full recount.
		/// </summary>
		private List<float> fpsTracker = new List<float>();
		private float deltaFPSTime;

		/// <summary>
		/// Set to the sample count divided by their summed time. For example, eleven samples of
		/// 0.02 s sum to 0.22 s, giving 50.
		/// </summary>
		float	fps = 0;
		float	fpsTotal = 0;
		/// <summary>
		/// Wraps around every second. The mini-map shows walking frame 1 during the second half of
		/// each second and frame 0 otherwise.
		/// </summary>
		float	animForMini = 0;
		/// <summary>
		/// Checked at the top of Update, so an exit request takes effect on the next frame, not
		/// inside the handler that set it.
		/// </summary>
		bool	bExit = false;
		bool	bNoMoreLevels = false;

		/// <summary>
		/// Seconds left to show the cave title. It is set to 3 at each map load, and the HUD stays
		/// hidden until it reaches zero.
		/// </summary>
		float	fTitleTime = 0;
		float	fTitleAlpha = 0;
		float	fHUDAlpha = 0;

		string	strMinerDialogString;
		/// <summary>
		/// True while a radio message is up. It stops GameData.Update until Select clears it, and
		/// it drives fMinerDialogAlpha toward 1.
		/// </summary>
		bool	bMinerDialog = false;
		float	fMinerDialogAlpha = 0;
		Texture2D	texMinerDialogTexture;
		bool	m_bShowMiniMap = true;
		bool	bShowHUD = true;
		/// <summary>
		/// When false, every talk handler and the storage message are ignored. PlayEnded clears it,
		/// and StartMapLoad sets it again.
		/// </summary>
		bool	bDialogEnabled = true;

		/// <summary>
		/// Selects where the next-rock preview is drawn: bottom right while true, top centre
		/// otherwise.
		/// </summary>
		bool	m_bRockThrower;

		// Combo display
		float	fComboShowTimer;
		/// <summary>
		/// The chain length from the last Combo event. It selects both the banner texture and the
		/// sound tier.
		/// </summary>
		int		nComboCount;
		string	strComboInfo;

		// Shadowmapping
		private RenderTargetCube shadowRenderTarget;
		/// <summary>
		/// A depth buffer sized to the shadow map. It is swapped in for the device's buffer while
		/// the cube faces render.
		/// </summary>
		private DepthStencilBuffer shadowDepthStencilBuffer;
		private TextureCube shadowmap;
		public TextureCube ShadowMap
		{
			// Refreshed on every Render. It is null when shadows are disabled or there are no
			// lights.
			get { return shadowmap; }
		}

		// Debug
		List<string> DebugStringList = new List<string>();

		// Resources
		Texture2D		texturePlayer1Icon;
		/// <summary>
		/// The frame drawn around the next-rock preview.
		/// </summary>
		Texture2D		textureBracket;
		Texture2D		textureWalkie;
		/// <summary>
		/// Mini-map textures, indexed by position: 0 stone, 1 pit, 2 floor, 3 rock thrower, 4 save,
		/// 5 extra life, 6 dynamite. The HUD also reuses index 6 for the dynamite count, so the add
		/// order in InitScreen must not change.
		/// </summary>
		List<Texture2D>	textureCaveMini = new List<Texture2D>(2);
		/// <summary>
		/// Indexed by rock colour 0 to 7. Mini-map rocks are clamped to 7 so they stay inside these
		/// eight entries.
		/// </summary>
		List<Texture2D>	textureRockMini = new List<Texture2D>(8);
		List<Texture2D>	textureRockLG = new List<Texture2D>(8);
		/// <summary>
		/// Sprite sheets of 16x16 frames, with columns for animation frames and rows for facing.
		/// Index 2 is also the rescued-count icon.
		/// </summary>
		List<Texture2D>	texturePlayerMini = new List<Texture2D>(2);
		/// <summary>
		/// Order: 0 Ok, 1 Good, 2 Awesome, 3 the plain Combo banner, matching the thresholds in
		/// RenderCombo.
		/// </summary>
		List<Texture2D>	textureCombos = new List<Texture2D>(4);

		/// <summary>
		/// Constructor.
		/// </summary>
		public GameScreen(Game game)
			: base(game)
		{
		}

		/// <summary>
		/// Allow exiting the game
		/// </summary>
		public void ExitGame()
		{
			// Only sets the flag. Update makes the screen change on its next call.
			bExit = true;
		}

		/// <summary>
		/// Creates the cube render target and matching depth buffer at CaveInGame.shadowMapSize. It
		/// is called from InitScreen and again from Render whenever the depth buffer has been
		/// disposed.
		/// </summary>
		internal void InitShadowMaps()
		{
			IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
			GraphicsDevice device = graphicsService.GraphicsDevice;

			// The targets of an earlier call are released before new ones are made.
			if (shadowRenderTarget != null) {
				// Both objects are created together, so a non-null target implies a depth buffer
				// to release as well.
				shadowRenderTarget.Dispose();
				shadowDepthStencilBuffer.Dispose();
			}
			shadowRenderTarget = new RenderTargetCube( device, CaveInGame.shadowMapSize, false, SurfaceFormat.Single, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PlatformContents );
			shadowDepthStencilBuffer = new DepthStencilBuffer( device, CaveInGame.shadowMapSize, CaveInGame.shadowMapSize, DepthFormat.Depth24Stencil8 );
		}

		/// <summary>
		/// Called when graphics resources need to be loaded.
		/// </summary>
		public override void OnCreateDevice()
		{
			// This builds the renderer, effects and textures that the cave and later drawing need.
			InitScreen();

			// OnMapLoaded ignores its argument, so null only serves to build the cave shape from
			// the current CaveData.
			OnMapLoaded(null);

			base.OnCreateDevice();
		}

		/// <summary>
		/// Rebuilds every per-screen helper and reloads all HUD textures. Each list is cleared
		/// first, so calling it again from OnEnterScreen does not add duplicate entries that would
		/// shift the fixed indices.
		/// </summary>
		private void InitScreen()
		{
			// Create a new instance of the entity renderer.
			renderer = new EntityRenderer(game);

			particles = new Particles(game);

			sfx = new SpecialFX(game, particles);

			billboards = new Billboards(game);

			texturePlayer1Icon = CaveInTextureSet.LoadTexture(CaveInTexture.Player1);
			textureBracket = CaveInTextureSet.LoadTexture(CaveInTexture.Bracket);
			textureWalkie = CaveInTextureSet.LoadTexture("UI/FrontEnd/WalkieTalkie");
			texMinerDialogTexture = CaveInTextureSet.LoadTexture(CaveInTexture.Player1Big);

			textureCaveMini.Clear();
			textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Stone));
			textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Pit));
			textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Floor));
			textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.RockThrower));
			textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Save));
			textureCaveMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.ExtraLife));

			// The dynamite icon at index 6 differs by mode, so both the mini-map and the HUD
			// counter show the mode's variant.
			if (CaveInGame.GameData.IsNotStoryMode()) {
				textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/DynamiteStick"));
			} else {
				textureCaveMini.Add(CaveInTextureSet.LoadTexture("UI/Dynamite"));
			}


			textureRockMini.Clear();
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Blue));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Red));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Green));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Purple));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Yellow));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Orange));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Cyan));
			textureRockMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Grey));

			textureRockLG.Clear();
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Blue_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Red_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Green_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Purple_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Yellow_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Orange_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Cyan_LG));
			textureRockLG.Add(CaveInTextureSet.LoadTexture(CaveInTexture.Rock_Grey_LG));

			texturePlayerMini.Clear();
			texturePlayerMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.PlayerRedAnim));
			texturePlayerMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.PlayerBlueAnim));
			texturePlayerMini.Add(CaveInTextureSet.LoadTexture(CaveInTexture.MinerAnim));

			textureCombos.Clear();
			textureCombos.Add(CaveInTextureSet.LoadTexture("UI/Ok"));
			textureCombos.Add(CaveInTextureSet.LoadTexture("UI/Good"));
			textureCombos.Add(CaveInTextureSet.LoadTexture("UI/Awesome"));
			textureCombos.Add(CaveInTextureSet.LoadTexture("UI/Combo"));

			// Called last so that the shadow targets exist before Render checks them.
			InitShadowMaps();
		}

		/// <summary>
		/// Called when this screen becomes the active screen
		/// </summary>
		public override void OnEnterScreen(Screen prevScreen)
		{
			// This runs again on every entry, so helpers created by an earlier entry are replaced.
			InitScreen();

			// Each handler here is matched by an UnregisterEvent call with the same name in
			// OnExitScreen. Adding an event means editing both lists.
			CaveInGame.GameData.RegisterEvent("StartMapLoad", new EventHandler(OnStartMapLoad));
			CaveInGame.GameData.RegisterEvent("MapLoaded", new EventHandler(OnMapLoaded));
			CaveInGame.GameData.RegisterEvent("Miner1Talk", new EventHandler(OnMiner1Talk));
			CaveInGame.GameData.RegisterEvent("Miner2Talk", new EventHandler(OnMiner2Talk));
			CaveInGame.GameData.RegisterEvent("Player2Talk", new EventHandler(OnPlayer2Talk));
			CaveInGame.GameData.RegisterEvent("Player1Talk", new EventHandler(OnPlayer1Talk));
			CaveInGame.GameData.RegisterEvent("NoMiniMap", new EventHandler(OnNoMiniMap));

			CaveInGame.GameData.RegisterEvent("RockThrowerStart", new EventHandler(OnRockThrowerStart));
			CaveInGame.GameData.RegisterEvent("RockThrowerStop", new EventHandler(OnRockThrowerStop));

			// RestartRequested and PlayEnded share one handler, so a restart also closes and
			// disables the radio dialog.
			CaveInGame.GameData.RegisterEvent("RestartRequested", new EventHandler(OnPlayEnded));
			CaveInGame.GameData.RegisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
			CaveInGame.GameData.RegisterEvent("ExitGame", new EventHandler(OnExitGame));
			CaveInGame.GameData.RegisterEvent("NoMoreLevels", new EventHandler(OnNoMoreLevels));

			CaveInGame.GameData.RegisterEvent("AddBillboard", new EventHandler(OnAddBillboard));
			CaveInGame.GameData.RegisterEvent("RemoveBillboard", new EventHandler(OnRemoveBillboard));

			CaveInGame.GameData.RegisterEvent("Combo", new EventHandler(OnComboInfo));

			CaveInGame.GameData.RegisterEvent("DebugMessage", new EventHandler(OnDebugMessage));

			CaveInGame.GameData.RegisterEvent("StorageProblem", new EventHandler(OnStorageProblem));


			// sfx is created in InitScreen above, so this must follow it.
			sfx.StartFX();

			// Re-entering from this same screen keeps the running game. Entering from any other
			// screen starts a new one.
			if (prevScreen != this) {
				CaveInGame.GameData.StartGame();
			}

			base.OnEnterScreen(prevScreen);
		}

		/// <summary>
		/// Called when this screen is no longer the active screen.
		/// </summary>
		public override void OnExitScreen(Screen nextScreen)
		{
			// Mirrors the registrations in OnEnterScreen, event by event.
			CaveInGame.GameData.UnregisterEvent("StartMapLoad", new EventHandler(OnStartMapLoad));
			CaveInGame.GameData.UnregisterEvent("MapLoaded", new EventHandler(OnMapLoaded));
			CaveInGame.GameData.UnregisterEvent("Miner1Talk", new EventHandler(OnMiner1Talk));
			CaveInGame.GameData.UnregisterEvent("Miner2Talk", new EventHandler(OnMiner2Talk));
			CaveInGame.GameData.UnregisterEvent("Player2Talk", new EventHandler(OnPlayer2Talk));
			CaveInGame.GameData.UnregisterEvent("Player1Talk", new EventHandler(OnPlayer1Talk));
			CaveInGame.GameData.UnregisterEvent("NoMiniMap", new EventHandler(OnNoMiniMap));

			CaveInGame.GameData.UnregisterEvent("RockThrowerStart", new EventHandler(OnRockThrowerStart));
			CaveInGame.GameData.UnregisterEvent("RockThrowerStop", new EventHandler(OnRockThrowerStop));

			CaveInGame.GameData.UnregisterEvent("RestartRequested", new EventHandler(OnPlayEnded));
			CaveInGame.GameData.UnregisterEvent("PlayEnded", new EventHandler(OnPlayEnded));
			CaveInGame.GameData.UnregisterEvent("ExitGame", new EventHandler(OnExitGame));
			CaveInGame.GameData.UnregisterEvent("NoMoreLevels", new EventHandler(OnNoMoreLevels));

			CaveInGame.GameData.UnregisterEvent("AddBillboard", new EventHandler(OnAddBillboard));
			CaveInGame.GameData.UnregisterEvent("RemoveBillboard", new EventHandler(OnRemoveBillboard));

			CaveInGame.GameData.UnregisterEvent("Combo", new EventHandler(OnComboInfo));

			CaveInGame.GameData.UnregisterEvent("DebugMessage", new EventHandler(OnDebugMessage));

			CaveInGame.GameData.UnregisterEvent("StorageProblem", new EventHandler(OnStorageProblem));

			sfx.StopFX();

			base.OnExitScreen(nextScreen);
		}

		/// <summary>
		/// Runs the game logic and returns the screen that should be active next.
		/// </summary>
		public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
		{
			// Exit destination by priority: custom levels return to the editor, then NoMoreLevels
			// goes to results, and anything else goes to the main menu.
			if (bExit == true) {
				if (CaveInGame.GameData.CustomLevels) {
					return new EditorScreen(GameInstance);
				} else if (bNoMoreLevels) {
					return new ResultsScreen(GameInstance);
				} else {
					return new MainMenuScreen(GameInstance);
				}
			}

			// World systems take this step. The title, HUD and dialog fades below use the real
			// elapsed time, so they keep animating while the world is frozen.
			float deltaTime = (float)elapsedTime.TotalSeconds;

			// The condition tests alpha rather than bMinerDialog. This keeps the world frozen
			// while a dismissed dialog fades out, about 0.25 s at the 4-per-second rate.
			if (CaveInGame.GameData.Paused || (bDialogEnabled && fMinerDialogAlpha > 0)) {
				deltaTime = 0;
			}

			// Game logic stops for the whole time a radio message is open, even before it has
			// faded in.
			if (!bMinerDialog) {
				bool bOver = CaveInGame.GameData.Update(time, elapsedTime);
				if (bOver == true) {
					// Where a finished game goes: survival to top scores, battle to the main menu,
					// and any other mode to the game-over screen.
					if (CaveInGame.GameData.IsSurvivalMode()) {
						return new TopScoreScreen(GameInstance);
					} else if (CaveInGame.GameData.IsBattleMode()) {
						return new MainMenuScreen(GameInstance);
					} else {
						return new GameOverScreen(GameInstance);
					}
				}
			}

			if (deltaTime > 0) {
				// The trim happens before the add, so up to eleven samples are averaged.
				while (fpsTracker.Count > 10) {
					fpsTotal -= fpsTracker[0];
					fpsTracker.RemoveAt(0);
				}

				// Clamping keeps one long stall, such as a load, from dragging the average down
				// for the next eleven frames.
				fpsTracker.Add(Math.Min(deltaTime, 1));
				fpsTotal += Math.Min(deltaTime, 1);

				if (fpsTotal > 0)
					fps = fpsTracker.Count / fpsTotal;

				deltaFPSTime += deltaTime;

				if (deltaFPSTime > 1) {
					deltaFPSTime -= 1;
				}
			}
			// Stays at zero while frozen, so mini-map walkers hold their current frame.
			animForMini += deltaTime;

			if (animForMini > 1) {
				animForMini -= 1;
			}

			// Counts down only with world time, so a combo banner does not expire during a pause
			// or dialog.
			if (fComboShowTimer > 0) {
				fComboShowTimer -= deltaTime;
			}

			if (fTitleTime > 0) {
				fTitleTime -= (float)elapsedTime.TotalSeconds;
				// Fades in at one unit per second, reaching full alpha after 1 s of the 3 s title
				// time, then fades out over about 1 s once the time runs out.
				fTitleAlpha = Math.Min(fTitleAlpha + (float)(elapsedTime.TotalSeconds * 1), 1);
			} else {
				fTitleAlpha = Math.Max(fTitleAlpha - (float)(elapsedTime.TotalSeconds * 1), 0);
			}

			// The HUD waits for the title time to end, so the two never fade in together.
			if (bShowHUD && fTitleTime <= 0) {
				fHUDAlpha = Math.Min(fHUDAlpha + (float)(elapsedTime.TotalSeconds * 1), 1);
			} else {
				fHUDAlpha = Math.Max(fHUDAlpha - (float)(elapsedTime.TotalSeconds * 1), 0);
			}


			if (bMinerDialog) {
				// A rate of 4 per second makes the walkie-talkie slide in or out in a quarter
				// second.
				fMinerDialogAlpha = Math.Min(fMinerDialogAlpha + (float)(elapsedTime.TotalSeconds * 4.0f), 1);
			} else {
				fMinerDialogAlpha = Math.Max(fMinerDialogAlpha - (float)(elapsedTime.TotalSeconds * 4.0f), 0);
			}

			// Update the entity renderer.
			renderer.Update(deltaTime);
			
			particles.Update(deltaTime);

			// Effects get real time rather than deltaTime, so they keep running while paused or
			// during a dialog.
			sfx.Update((float)elapsedTime.TotalSeconds);

			// Update the billboards
			billboards.Update(deltaTime);

			// Input is read only when no overlay, such as the game menu, is open. This stops a
			// held Start from opening a second menu.
			if (overlay == null) {
				if (MenuStartPressed()) {
					new GameMenu(GameInstance, this);
				} else if (MenuSelectPressed()) {
					// Select dismisses the radio dialog, which lets GameData.Update run again.
					bMinerDialog = false;
				}
			}
			
			// The base result becomes the next screen when none of the exits above applied.
			return base.Update(time, elapsedTime);
		}

		/// <summary>
		/// This is called when the game screen is rendered
		/// </summary>
		public override void Render()
		{
			// Rebuilds the shadow targets whenever they have been disposed, before any of them is
			// used this frame.
			if (shadowDepthStencilBuffer.IsDisposed) {
				InitShadowMaps();
			}

			// Draw 3D stuff like the player and the ground plane.
            foreach (var entity in CaveInGame.GameData.EntityList)
            {
                entity.Render(renderer);
            }

			IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
			GraphicsDevice device = graphicsService.GraphicsDevice;
			Viewport viewport = device.Viewport;

			// Fixed opaque, depth-tested state for the shadow pass and the 3D scene. The HUD
			// section later turns depth writes off.
			device.RenderState.AlphaTestEnable = false;
			device.RenderState.AlphaBlendEnable = false;
			device.RenderState.DepthBufferEnable = true;
			device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
			device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
			device.RenderState.DepthBufferWriteEnable = true;

			// Shadows come only from Light.Lights[0]. The current target and depth buffer are
			// saved here so they can be restored after the six faces.
			if (CaveInGame.Settings.ShadowsEnabled && Light.Lights.Count > 0) {
				RenderTarget2D renderTarget = device.GetRenderTarget(0) as RenderTarget2D;
				DepthStencilBuffer depthStencilBuffer = device.DepthStencilBuffer;

				device.DepthStencilBuffer = shadowDepthStencilBuffer;

				viewport.X = 0;
				viewport.Y = 0;
				viewport.Width = CaveInGame.shadowMapSize;
				viewport.Height = CaveInGame.shadowMapSize;

				device.Viewport = viewport;

				// A 90-degree field of view with aspect 1 makes each face cover exactly one sixth
				// of the directions around the light. Near 1 and far 600 bound the shadow range.
				Matrix projection = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 1, 600);
				Matrix view = Matrix.Identity;

				Vector3 targetVec = Vector3.Zero;
				Vector3 upVec = Vector3.Zero;

				// Steps through the CubeMapFace enum values in order, from PositiveX through
				// NegativeZ, so each of the six faces is drawn once.
				for (CubeMapFace cubeFace = CubeMapFace.PositiveX; cubeFace <= CubeMapFace.NegativeZ; ++cubeFace) {
					switch (cubeFace) {
					case CubeMapFace.PositiveX:
						targetVec = Vector3.UnitX;
						upVec = new Vector3(0, 1, 0);
						break;
					case CubeMapFace.NegativeX:
						targetVec = -Vector3.UnitX;
						upVec = new Vector3(0, 1, 0);
						break;
					case CubeMapFace.PositiveZ:
						targetVec = Vector3.UnitZ;
						upVec = new Vector3(0, 1, 0);
						break;
					case CubeMapFace.NegativeZ:
						targetVec = -Vector3.UnitZ;
						upVec = new Vector3(0, 1, 0);
						break;
					case CubeMapFace.PositiveY:
						targetVec = Vector3.UnitY;
						// Faces looking up or down need a non-vertical up vector, because
						// CreateLookAt cannot use an up vector parallel to the view direction.
						upVec = new Vector3(0, 0, -1);
						break;
					case CubeMapFace.NegativeY:
						targetVec = -Vector3.UnitY;
						upVec = new Vector3(0, 0, 1);
						break;
					}

					view = Matrix.CreateLookAt(Light.Lights[0].Transform.Position, Light.Lights[0].Transform.Position + targetVec, upVec);
					// These sign flips mirror each face's view matrix. Changing any of them
					// changes which texel a direction lookup into the finished cube map returns.
					view.M41 = view.M41 * -1;

					switch (cubeFace) {
					case CubeMapFace.PositiveX:
					case CubeMapFace.NegativeX:
						// The X faces negate the row that multiplies world Z, while all other
						// faces negate the row that multiplies world X.
						view.M31 = view.M31 * -1;
						view.M32 = view.M32 * -1;
						view.M33 = view.M33 * -1;
						view.M34 = view.M34 * -1;
						break;
					default:
						view.M11 = view.M11 * -1;
						view.M12 = view.M12 * -1;
						view.M13 = view.M13 * -1;
						view.M14 = view.M14 * -1;
						break;
					}

					// Unbinding first ends work on the previous face before the next face of the
					// cube target is bound.
					device.SetRenderTarget(0, null);
					device.SetRenderTarget(0, shadowRenderTarget, cubeFace);

					// Cleared to white, so texels that no caster covers keep the maximum value in
					// the single-channel float target.
					device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);

					viewport.X = 0;
					viewport.Y = 0;
					viewport.Width = CaveInGame.shadowMapSize;
					viewport.Height = CaveInGame.shadowMapSize;

					device.Viewport = viewport;

					// Both the cave and the entities cast shadows. Each receives the light radius
					// along with the face's matrices.
					cave.RenderShadow(view, projection, Light.Lights[0].Radius);
					renderer.RenderShadows(view, projection, Light.Lights[0].Radius);
				}

				// Restores the saved depth buffer and target. A null target returns drawing to the
				// back buffer.
				device.DepthStencilBuffer = depthStencilBuffer;

				device.SetRenderTarget(0, renderTarget);

				shadowmap = shadowRenderTarget.GetTexture();
			} else {
				// A null map makes the following scene passes draw without shadows.
				shadowmap = null;
			}

			// Resets the viewport from the shadow size to the fixed drawing size before the main
			// scene is drawn.
			device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

			viewport.X = 0;
			viewport.Y = 0;
			viewport.Width = CaveInGame.FixedDrawingWidth;
			viewport.Height = CaveInGame.FixedDrawingHeight;

			device.Viewport = viewport;

			// Draw order matters: opaque cave and entities first, then particles, indicators and
			// billboards on top.
			cave.Render(shadowmap);

			renderer.Render(shadowmap);

			particles.Render();

			renderer.RenderIndicators();

			billboards.Render();

			// While paused, the 3D scene is still drawn, but all HUD layers are skipped.
			if (CaveInGame.GameData.Paused) {
				base.Render();
				return;
			}

			device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

			Font.Begin();

			// Each layer checks its own alpha and returns at zero. The play clock is scaled by the
			// inverse of the dialog alpha, so it fades out as the walkie-talkie slides in.
			RenderTitle(fTitleAlpha);

			RenderHUD(fHUDAlpha);

			RenderTimer(fHUDAlpha);

			RenderCombo(fHUDAlpha);

			RenderDialog(fMinerDialogAlpha);

			RenderPlayTime(fHUDAlpha * (1 - fMinerDialogAlpha));

			if (CaveInGame.Settings.FPSEnabled) {
				Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y + SafeArea.Height - 16, string.Format("FPS: {0:F2}", fps), FontFlags.Left);
			}

			SpriteBatch.End();

			Font.End();

			base.Render();
		}

		/// <summary>
		/// Draws lives, rescued count, dynamite, next-rock preview, mini-map, cave title and score.
		/// fAlpha must be positive for anything to appear.
		/// </summary>
		internal void RenderHUD(float fAlpha)
		{
			if (fAlpha <= 0) {
				return;
			}

			Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);
 
			// Survival mode shows neither lives nor the rescued count.
			if (!CaveInGame.GameData.IsSurvivalMode()) {
				for (int i = 0; i < CaveInGame.GameData.NumLives; ++i) {
					// Icons step 18 px to the right. For example, three lives draw at SafeArea.X
					// plus 0, 18 and 36.
					SpriteBatch.Draw(
						texturePlayer1Icon,
						new Rectangle( SafeArea.X + (i * 18), SafeArea.Y + 30, 16, 16 ),
						new Color(fBlendColor)
						);
				}

				// Player Count Display
				SpriteBatch.Draw(
					texturePlayerMini[2],
					new Rectangle(SafeArea.X + 260, SafeArea.Y + 8, 16, 16),
					new Rectangle(0, 0, 16, 16),
					new Color(fBlendColor)
					);

				// Shows the rescued count for this level plus the stored total.
				Font.Draw(FontStyle.Adventure16, SafeArea.X + 260 + 18, SafeArea.Y, string.Format("X{0:D}", CaveInGame.GameData.NumRescued + CaveInGame.GameData.TotalRescued), fBlendColor, FontFlags.Left);
			}

			// Dynamite Count Display
			for (int i = 0; i < CaveInGame.GameData.NumDynamite; ++i) {
				// Dynamite icons grow leftward from SafeArea.X + 360, 18 px apart.
				SpriteBatch.Draw(
					textureCaveMini[6],
					new Rectangle(SafeArea.X + 360 - (i * 18), SafeArea.Y + 8, 16, 16 ),
					new Color(fBlendColor)
					);
			}

			// Extra Rock Display
			if (CaveInGame.GameData.NextRockColor!=-1)
			{
				// A NextRockColor of -1 means no preview. Otherwise it indexes the eight large
				// rock textures.
				if (m_bRockThrower)
				{
					SpriteBatch.Draw(
						textureRockLG[CaveInGame.GameData.NextRockColor],
						new Rectangle(640 + 95, SafeArea.Y + SafeArea.Height - 96, 50, 50),
						Color.White
						);
					SpriteBatch.Draw(
						textureBracket,
						new Rectangle(640 + 80, SafeArea.Y + SafeArea.Height - 96, 80, 60),
						Color.White
						);
				}
				else
				{
					// The 50-pixel rock and 80-pixel bracket both centre on x = 640 near the top
					// of the screen.
					SpriteBatch.Draw(
						textureRockLG[CaveInGame.GameData.NextRockColor],
						new Rectangle(640 - 25, SafeArea.Y + 36, 50, 50),
						Color.White
						);
					SpriteBatch.Draw(
						textureBracket,
						new Rectangle(640 - 40, SafeArea.Y + 36, 80, 60),
						Color.White
						);
				}
			}

			if (m_bShowMiniMap) {
				// Multiplayer survival shows the map at half alpha.
				RenderMiniMap(CaveInGame.GameData.IsSurvivalModeMultiplayer() ? (fAlpha * 0.5f) : fAlpha );
			}

			Font.Draw(FontStyle.Adventure8, SafeArea.X + SafeArea.Width, SafeArea.Y, CaveInGame.GameData.CaveData.CaveTitle, fBlendColor, FontFlags.Right);
			// The score is zero-padded to nine digits, so 1234 shows as "000001234".
			Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y, string.Format("{0:D9}", CaveInGame.GameData.Score), fBlendColor, FontFlags.Left);
		}

		/// <summary>
		/// Ends the caller's sprite batch, draws tiles and then entities in two texture-sorted
		/// batches, and ends with a fresh default AlphaBlend batch. The caller must have a batch
		/// open, and can keep drawing after this returns.
		/// </summary>
		internal void RenderMiniMap(float fAlpha)
		{
			int TILESIZE = 16;

			int sx = CaveInGame.GameData.CaveData.CaveSizeX;
			int sz = CaveInGame.GameData.CaveData.CaveSizeZ;
			
			if (sx >= 20) {
				// Caves 20 or more tiles wide use 8-pixel tiles, so a 24-wide cave is 192 px
				// across.
				TILESIZE = 8;
			}
			// Right-aligns the map by subtracting its full width from the safe area's right edge.
			int		x = SafeArea.X + SafeArea.Width - TILESIZE * sx;
			int		y = SafeArea.Y + 24;

			Rectangle	rc = new Rectangle(0, 0, TILESIZE,TILESIZE);

            Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);
            Color blendColor = new Color(fBlendColor);

			SpriteBatch.End();
			// Texture sorting groups draws by texture. Tiles go in their own batch so that
			// entities, drawn in the next batch, always appear over them.
			SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);

			for (int i = 0; i < sx; ++i) {
				for (int j = 0; j < sz; ++j) {
					CaveTile tile = CaveInGame.GameData.CaveData.GetTile(i, j);

					rc.X = x + i * TILESIZE;
					rc.Y = y + j * TILESIZE;

					// Flat tiles, and pits marked NoFall, draw as floor. Ordinary pits draw as
					// pits, and walls and stalactites as stone. Other tile types leave a gap.
					switch (tile.flags & CaveTiles.TypeMask) {
					case CaveTiles.Flat:
						SpriteBatch.Draw(textureCaveMini[2], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 1);
						break;
					case CaveTiles.Pit:
						if ((tile.flags & CaveTiles.Flag_NoFall) != 0) {
							SpriteBatch.Draw(textureCaveMini[2], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 1);
						} else {
							SpriteBatch.Draw(textureCaveMini[1], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 1);
						}
						break;
					case CaveTiles.Wall:
					case CaveTiles.Stalactite:
						SpriteBatch.Draw(textureCaveMini[0], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 1);
						break;
					}
				}
			}
			SpriteBatch.End();
			SpriteBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);

			for (int i = 0; i < CaveInGame.GameData.EntityList.Count; ++i) {
				Entity entity = CaveInGame.GameData.EntityList[i];
				// Converts a world position to fractional tile units. If CaveData.sizeTile were
				// 10, X = 35 gives 3.5, which is 56 px at 16-pixel tiles.
				float ex = entity.Transform.Position.X / CaveData.sizeTile;
				float ez = entity.Transform.Position.Z / CaveData.sizeTile;

				// Entities outside the cave grid are skipped so they cannot be drawn off the map.
				if (ex < 0 || ez < 0 || ex > CaveInGame.GameData.CaveData.CaveSizeX-1 || ez > CaveInGame.GameData.CaveData.CaveSizeZ-1) {
					continue;
				}

				rc.X = x + (int)(ex * TILESIZE);
				rc.Y = y + (int)(ez * TILESIZE);

				switch (entity.Desc.type) {
				case EntityType.Rock:
				{
					int index = entity.Desc.iParam4;
					if (index > 7) {
						index = 7;
					}
					SpriteBatch.Draw(textureRockMini[index], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
					break;
				}
				case EntityType.Miner:
				{
					// Picks the sprite-sheet row from the facing direction: X below -0.5 gives row
					// 3, X above 0.5 row 2, Z below -0.5 row 1, and anything else row 0.
					int row = 0;
					if (entity.DestFaceDir.X < -0.5f) {
						row = 3;
					} else if (entity.DestFaceDir.X > 0.5f) {
						row = 2;
					} else if (entity.DestFaceDir.Z < -0.5f) {
						row = 1;
					} else {
						row = 0;
					}
					int frame = 0;
					// Alternates between two frames every half second, following the wrap of
					// animForMini.
					if (animForMini > 0.5f) {
						frame = 1;
					}
					Rectangle src = new Rectangle(0, 0, 16, 16);
					src.X = frame * 16;
					src.Y = row * 16;

					int index = entity.Desc.iParam4;
					// Capped at 2 because there are only three miner sprite sheets.
					if (index > 2) {
						index = 2;
					}
					SpriteBatch.Draw(texturePlayerMini[index], rc, src, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
					break;
				}
				case EntityType.Collapse:
						// A collapse reuses the stone tile image.
						SpriteBatch.Draw(textureCaveMini[0], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
						break;
				case EntityType.RockThrower:
						SpriteBatch.Draw(textureCaveMini[3], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
						break;
				case EntityType.Save:
						SpriteBatch.Draw(textureCaveMini[4], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
						break;
				case EntityType.ExtraLife:
						SpriteBatch.Draw(textureCaveMini[5], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
						break;
				case EntityType.Dynamite:
						SpriteBatch.Draw(textureCaveMini[6], rc, null, blendColor, 0, Vector2.Zero, SpriteEffects.None, 0);
						break;
				}
			}

			SpriteBatch.End();
			// Reopens a plain batch so the caller's later Draw calls and its End still match.
			SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
		}

		internal void RenderTitle(float fAlpha)
		{
			if (fAlpha <= 0 ) {
				return;
			}

			Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);

			// Title, wrapped subtitle and hint are stacked around screen centre x = 640, at y 340,
			// 380 and 450.
			Font.Draw(FontStyle.CaveDefault, 640, 340, CaveInGame.GameData.CaveData.CaveTitle, fBlendColor, FontFlags.Center);
			Font.DrawWrap(FontStyle.CaveDefault, 640, 380, SafeArea.Width, 100, CaveInGame.GameData.CaveData.CaveSubtitle, fBlendColor, FontFlags.Center);
			Font.Draw(FontStyle.Adventure16, 640, 450, CaveInGame.GameData.CaveData.CaveHint, fBlendColor, FontFlags.Center);
		}

		internal void RenderDialog(float fAlpha)
		{
			if (fAlpha <= 0) {
				return;
			}

			Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);

			// Slides the dialog in from the left. At alpha 0.5 the offset is -512 px, and at full
			// alpha it is 0.
			float fOffset = -1024.0f * (1 - fAlpha);

			int delta = (int)fOffset;
			int sy = SafeArea.Y + SafeArea.Height - 252;

			SpriteBatch.Draw(textureWalkie, new Rectangle(SafeArea.X + 60 + delta, sy, 1024, 256), new Color(fBlendColor));
			SpriteBatch.Draw(texMinerDialogTexture, new Rectangle(SafeArea.X + delta - 60, sy - 36, 360, 360), new Color(fBlendColor));

			// The message wraps in a 600 by 100 box to the right of the portrait, moving with the
			// same slide offset.
			Font.DrawWrap(FontStyle.CaveDefaultGrey24, 255 + SafeArea.X + delta, sy + 70, 600, 100, strMinerDialogString, fBlendColor, FontFlags.Left | FontFlags.VCenter);
		}

		internal void RenderTimer(float fAlpha)
		{
			if (fAlpha <= 0 ) {
				return;
			}

			// Hidden only when the timer is both inactive and at or below zero, so a stopped timer
			// with time left still shows.
			if (!CaveInGame.GameData.TimerActive && CaveInGame.GameData.Timer <= 0)
				return;

			Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);

			// For example, Timer 75.42 gives t 75, tm 1, ts 15 and tc 42, shown as "1:15" with
			// "42" beside it.
			int t = (int)CaveInGame.GameData.Timer;
			int tm = t / 60;
			int ts = t % 60;
			int tc = (int)((CaveInGame.GameData.Timer-t) * 100);

			Rectangle textRect = new Rectangle();

			if (tm > 0) {
				string str = string.Format("{0:D}:{1:D2}", tm, ts);
				Font.CalcTextRect(FontStyle.CaveDefault, str, ref textRect);
				Font.Draw(FontStyle.CaveDefault, 640, SafeArea.Y, str, fBlendColor, FontFlags.Center);
			} else {
				// Under a minute only the seconds show, padded to two digits, so 9 appears as
				// "09".
				string str = string.Format("{0:D2}", ts);
				Font.CalcTextRect(FontStyle.CaveDefault, str, ref textRect);
				Font.Draw(FontStyle.CaveDefault, 640, SafeArea.Y, str, fBlendColor, FontFlags.Center);
			}
			// Places the hundredths 8 px right of the centred main text, using the width
			// CalcTextRect measured.
			Font.Draw(FontStyle.CaveDefaultSm, 640 + (textRect.Width >> 1) + 8, SafeArea.Y + 5, string.Format("{0:D2}", tc), fBlendColor, FontFlags.Left);
		}

		internal void RenderPlayTime(float fAlpha)
		{
			if (fAlpha <= 0) {
				return;
			}

			Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);

			// Minutes are never folded into hours. For example, 125.5 s shows as "02:05:50", with
			// the last field in hundredths.
			int totalSeconds = (int)CaveInGame.GameData.TotalPlayTime;
			int s = totalSeconds % 60;
			int m = totalSeconds / 60;
			int c = (int)((CaveInGame.GameData.TotalPlayTime - totalSeconds) * 100);

			int x = SafeArea.X + SafeArea.Width - 32;
			int y = SafeArea.Y + SafeArea.Height - 32;

			Font.Draw(FontStyle.CaveDefaultGrey24, x, y, String.Format("{0:D2}:{1:D2}:{2:D2}", m, s, c), fBlendColor, FontFlags.Right);
		}

		internal void RenderOxygen(float fAlpha)
		{

		}

		internal void RenderCombo(float fAlpha)
		{
			// Nothing draws until a Combo event sets the timer, and nothing draws once it has run
			// out.
			if (fAlpha <= 0 || fComboShowTimer <= 0) {
				return;
			}

			float fScale = 1.0f;

			Vector4 fBlendColor = new Vector4(1, 1, 1, fAlpha);

			if (fComboShowTimer < 1.0f) {
				// Fades out over the final second. With 0.5 s left, alpha is halved.
				fBlendColor.W *= fComboShowTimer;
			}

			int w = (int)(256 * fScale);
			int h = (int)(128 * fScale);

			// The thresholds match the sounds in OnComboInfo: above 5 Awesome, exactly 5 Good,
			// exactly 4 Ok, and 3 or less the plain Combo banner.
			if (nComboCount > 5) {
				SpriteBatch.Draw(
					textureCombos[2],
					new Rectangle(SafeArea.X + 61, SafeArea.Y + SafeArea.Height - h, w, h),
					new Color(fBlendColor)
					);
			} else if (nComboCount > 4) {
				SpriteBatch.Draw(
					textureCombos[1],
					new Rectangle(SafeArea.X + 48, SafeArea.Y + SafeArea.Height - h, w, h),
					new Color(fBlendColor)
					);
			} else if (nComboCount > 3) {
				SpriteBatch.Draw(
					textureCombos[0],
					new Rectangle(SafeArea.X + 0, SafeArea.Y + SafeArea.Height - h, w, h),
					new Color(fBlendColor)
					);
			} else {
				SpriteBatch.Draw(
					textureCombos[3],
					new Rectangle(SafeArea.X + 61, SafeArea.Y + SafeArea.Height - h, w, h),
					new Color(fBlendColor)
					);
			}

			Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y + 64, strComboInfo, fBlendColor, FontFlags.Left);
		}


		/// <summary>
		/// Event handler for when the Combo event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnComboInfo(Event e)
		{
			// Uses as, so an event of any other type leaves data null and the next read throws.
			BasicEventInt3		data = e as BasicEventInt3;

			// The banner shows for three seconds of world time, fading during the last one.
			fComboShowTimer = 3;
			nComboCount = data.Param;

			// For example, a count of 4 with a Param2 of 150 gives "04", string-table text 68,
			// "+150", then string-table text 69.
			strComboInfo = string.Format("{0:D2} {1:S} +{2:D2} {3:S}", nComboCount, CaveInGame.StringTable[68], data.Param2, CaveInGame.StringTable[69]);

			// A chain of 3 or less plays no sound.
			if (data.Param > 5) {
				Sound.PlayCue("UI_Combo_Awesome");
			} else if (data.Param > 4) {
				Sound.PlayCue("UI_Combo_Good");
			} else if (data.Param > 3) {
				Sound.PlayCue("UI_Combo_Ok");
			}
		}


		/// <summary>
		/// Event handler for when the StartMapLoad event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnStartMapLoad(Event e)
		{
			// Resets all per-level presentation state: a 3-second title, hidden HUD, closed
			// dialog, mini-map on, dialogs allowed and HUD on.
			fTitleTime = 3;
			fHUDAlpha = 0;
			fMinerDialogAlpha = 0;
			bMinerDialog = false;
			m_bShowMiniMap = true;
			bDialogEnabled = true;
			bShowHUD = true;
		}

		/// <summary>
		/// Event handler for when the MapLoaded event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnMapLoaded(Event e)
		{
			// The previous cave shape is disposed before the replacement is built from the current
			// CaveData.
			if (cave != null) {
				cave.Dispose();
				cave = null;
			}
			
			cave = new CaveShape(game, CaveInGame.GameData.CaveData);
		}

		/// <summary>
		/// Event handler for when the Miner1Talk event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnMiner1Talk(Event e)
		{
			// Each talk handler follows the same pattern: swap the portrait, store the event text,
			// open the dialog and play the radio cue.
			if (bDialogEnabled == false) {
				return;
			}

			// A direct cast, so an event of another type throws InvalidCastException.
			BasicEvent data = (BasicEvent)e;

			texMinerDialogTexture = CaveInTextureSet.LoadTexture(CaveInTexture.PlayerRedBig);

			strMinerDialogString = data.Param;
			bMinerDialog = true;

			Sound.PlayCue("Miner_Radio");
		}

		/// <summary>
		/// Event handler for when the Miner2Talk event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnMiner2Talk(Event e)
		{
			if (bDialogEnabled == false) {
				return;
			}

			BasicEvent data = (BasicEvent)e;

			texMinerDialogTexture = CaveInTextureSet.LoadTexture(CaveInTexture.PlayerBlueBig);

			strMinerDialogString = data.Param;
			bMinerDialog = true;

			Sound.PlayCue("Miner_Radio");
		}

		/// <summary>
		/// Event handler for when the Player1Talk event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnPlayer1Talk(Event e)
		{
			if (bDialogEnabled == false) {
				return;
			}

			BasicEvent data = (BasicEvent)e;

			texMinerDialogTexture = CaveInTextureSet.LoadTexture(CaveInTexture.Player1Big);

			strMinerDialogString = data.Param;
			bMinerDialog = true;

			Sound.PlayCue("Miner_Radio");
		}

		/// <summary>
		/// Event handler for when the Player2Talk event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnPlayer2Talk(Event e)
		{
			if (bDialogEnabled == false) {
				return;
			}

			BasicEvent data = (BasicEvent)e;

			texMinerDialogTexture = CaveInTextureSet.LoadTexture(CaveInTexture.Player2Big);

			strMinerDialogString = data.Param;
			bMinerDialog = true;

			Sound.PlayCue("Miner_Radio");
		}

		/// <summary>
		/// Event handler for when the StorageProblem event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnStorageProblem(Event e)
		{
			if (bDialogEnabled == false) {
				return;
			}

			// Shown only when a storage device is selected. The text comes from string-table entry
			// 78, not from the event.
			if (CaveInGame.PlayerStorageDevice != null) {
				texMinerDialogTexture = CaveInTextureSet.LoadTexture(CaveInTexture.Player2Big);

				strMinerDialogString = CaveInGame.StringTable.Get(78); // this is easier than referencing the event data
				bMinerDialog = true;

				Sound.PlayCue("Miner_Radio");
			}
		}

		/// <summary>
		/// Event handler for when the NoMiniMap event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnNoMiniMap(Event e)
		{
			// Stays off until the next StartMapLoad turns it back on.
			m_bShowMiniMap = false;
		}

		/// <summary>
		/// Event handler for when the RockThrowerStart event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnRockThrowerStart(Event e)
		{
			// Moves the next-rock preview to the bottom-right corner.
			m_bRockThrower = true;
		}

		/// <summary>
		/// Event handler for when the RockThrowerStop event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnRockThrowerStop(Event e)
		{
			m_bRockThrower = false;
		}

		/// <summary>
		/// Event handler for when the ExitGame event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnExitGame(Event e)
		{
			ExitGame();
		}

		/// <summary>
		/// Event handler for when the PlayEnded event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnPlayEnded(Event e)
		{
			// Closes the dialog at once without a fade, and blocks new ones until the next map
			// load.
			bDialogEnabled = false;
			bMinerDialog = false;
			fMinerDialogAlpha = 0;
		}

		/// <summary>
		/// Event handler for when the NoMoreLevels event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnNoMoreLevels(Event e)
		{
			// Also requests exit, so Update goes to the results screen unless custom levels are
			// active.
			bExit = true;
			bNoMoreLevels = true;
		}

		/// <summary>
		/// Event handler for when the AddBillboard event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnAddBillboard(Event e)
		{
			BasicEventInt data = (BasicEventInt)e;
			// The integer parameter is cast directly to a billboard type, so senders must use that
			// enum's values.
			billboards.AddBillboard((Billboards.BillboardType)data.Param, data.Position);
		}

		/// <summary>
		/// Event handler for when the RemoveBillboard event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnRemoveBillboard(Event e)
		{
			BasicEventInt data = (BasicEventInt)e;
			billboards.RemoveBillboard((Billboards.BillboardType)data.Param, data.Position);
		}

		/// <summary>
		/// Event handler for when the DebugMessage event is raised.
		/// </summary>
		/// <param name="e">Event data</param>
		private void OnDebugMessage(Event e)
		{
			BasicEvent		data = (BasicEvent)e;

			// The trim happens before the add, so the list holds at most kMaxDebugStrings + 1
			// entries.
			while (DebugStringList.Count > kMaxDebugStrings) {
				DebugStringList.RemoveAt(0);
			}

			DebugStringList.Add(data.Param);
		}
	}
}
