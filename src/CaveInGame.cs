using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace CaveIn
{
	/// <summary>
	/// This is the main type for your game.
	/// </summary>
	class CaveInGame : Microsoft.Xna.Framework.Game
	{
		public const int FixedDrawingWidth = 1280;
		public const int FixedDrawingHeight = 720;
		public const string SettingsFile = "settings.xml";
		
		public const int shadowMapSize = 256;//256,works could go to 512,1024?,2048

		public const bool FixedTimeSteps = false;
		
		private int preferredWindowWidth = 1280;
		private int preferredWindowHeight = 720;
		
		static Settings settings = new Settings();
		static HighScoreTable highScoreTable = new HighScoreTable(); // holds the high scores

		private static ContentManager contentManager;
		static Camera camera;
		static GameData gameData;
		static OptionsData optionsData;
		static StringTable stringTable;
			
        GraphicsDeviceManager graphics;
		bool enableDrawScaling;
		RenderTarget2D drawBuffer;
        DepthStencilBuffer drawDepthBuffer;
        SpriteBatch spriteBatch;

		private bool justWentFullScreen;

		static Screen currentScreen;

		static PlatformID currentPlatform; // what operating system is the game running under?

		// The container for our save device
		static StorageDevice storageDevice = null;
		static StorageContainer storageContainer = null;
		/// <summary>
		/// The container used to save all our game data.
		/// </summary>
		public static StorageContainer StorageContainer
		{
			// The container is opened lazily. If the device is lost, the open container is
			// disposed and dropped, so callers must read this property again rather than hold onto
			// the result.
			get
			{
				// Open a storage container if we don't have one already
				if (HasValidStorage)
				{
					if (storageContainer == null)
					{
						try
						{
							// Opening can throw, for example when the device is removed. The
							// failure is reported as null, and the next call tries again.
							storageContainer = StorageDevice.OpenContainer("CaveIn");
						}
						catch
						{
							return null;
						}
					}
				}
				else if (storageContainer != null)
				{
					if (!storageContainer.IsDisposed)
					{
						storageContainer.Dispose();
					}
					storageContainer = null;
				}

				return storageContainer;
			}
		}

		public static bool HasValidStorage
		{
			get
			{
				if (StorageDevice != null && StorageDevice.IsConnected == true)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Reading StorageContainer here has side effects: it may open or dispose a container.
		/// </summary>
		public static bool HasValidContainer
		{
			get
			{
				if (StorageContainer != null && StorageContainer.StorageDevice.IsConnected == true)
				{
					return true;
				}
				return false;
			}
		}
		
		// The container for the player's save device
		static StorageDevice playerStorageDevice = null;
		static StorageContainer playerStorageContainer = null;
		/// <summary>
		/// The container used to save all our game data.
		/// </summary>
		public static StorageContainer PlayerStorageContainer
		{
			// Same lazy open and disconnect cleanup as StorageContainer, but for the device the
			// player chose.
			get
			{
				// Open a storage container if we don't have one already
				if (HasValidPlayerStorage)
				{
					if (playerStorageContainer == null)
					{
						try
						{
							playerStorageContainer = PlayerStorageDevice.OpenContainer("CaveIn");
						}
						catch
						{
							return null;
						}
					}
				}
				else if (playerStorageContainer != null)
				{
					if (!playerStorageContainer.IsDisposed)
					{
						playerStorageContainer.Dispose();
					}
					playerStorageContainer = null;
				}

				return playerStorageContainer;
			}
		}

		public static bool HasValidPlayerStorage
		{
			get
			{
				if (PlayerStorageDevice != null && PlayerStorageDevice.IsConnected == true)
				{
					return true;
				}
				return false;
			}
		}

		public static bool HasValidPlayerContainer
		{
			get
			{
				if (PlayerStorageContainer != null && PlayerStorageContainer.StorageDevice.IsConnected == true)
				{
					return true;
				}
				return false;
			}
		}		

		private static KeyboardState keyState;
		
		public static GameData GameData
		{
			get{ return gameData;}
		}
		
		public static OptionsData OptionsData
		{
			get{ return optionsData;}
		}

		public static Camera Camera
		{
			get{ return camera;}
		}

		public static Settings Settings
		{
			get{ return settings;}
		}

		public static HighScoreTable HighScoreTable
		{
			get { return highScoreTable; }
		}
		
		public static ContentManager ContentManager
		{
			get{ return contentManager;}
		}
				
        public static PlatformID CurrentPlatform
		{
			get{ return currentPlatform;}
		}

		public static KeyboardState KeyState
		{
			get{ return keyState;}
		}

		public static StringTable StringTable
		{
			get{ return stringTable;}
		}
		
		/// <summary>
		/// Loads all the localised strings in this game.
		/// </summary>
		public void LoadStrings()
		{
			stringTable.LoadStrings(Settings.MediaPath + "Locale\\", Settings.Locale);
		}
		
        /// <summary>
        /// Loads the game values from the current storage.
        /// </summary>
        public void LoadSettings()
        {
            settings = CaveIn.Settings.Load(SettingsFile);
        }

		/// <summary>
		/// Saves the game values to the current storage.
		/// </summary>
		public void SaveSettings()
		{
            // save
            Settings.Save(SettingsFile);
		}

        /// <summary>
        /// load the High score feed
        /// </summary>
        public void LoadHighScoreTable()
        {
            highScoreTable = CaveIn.HighScoreTable.Load("highscoretable.xml");
        }

        /// <summary>
        /// Save the High Score feed
        /// </summary>
        public void SaveHighScoreTable()
        {
            HighScoreTable.Save("highscoretable.xml");
        }
		
		/// <summary>
		/// Completes the asynchronous Guide device selector. The result can be null if no device
		/// was chosen, which HasValidStorage then reports as false.
		/// </summary>
		private void StorageSelectedCallback(IAsyncResult ar) 
		{
			StorageDevice = Guide.EndShowStorageDeviceSelector(ar);
		}

		private void PlayerStorageSelectedCallback(IAsyncResult ar) 
		{
			PlayerStorageDevice = Guide.EndShowStorageDeviceSelector(ar);
		}

		public static StorageDevice StorageDevice
		{
			get {return storageDevice;}
			set {storageDevice = value;}
		}

		public static StorageDevice PlayerStorageDevice
		{
			get {return playerStorageDevice;}
			set {playerStorageDevice = value;}
		}

		/// <summary>
		/// Commit any changes made to the storage.
		/// </summary>
		public static void CommitStorageContainer()
		{
			// Disposing the container is what commits pending writes. Nothing is committed when
			// the device is gone.
			if (HasValidStorage)
			{
				if (storageContainer != null && !storageContainer.IsDisposed)
				{
					storageContainer.Dispose();
					storageContainer = null;
				}
			}
		}
		
		/// <summary>
		/// Commit any changes made to the storage.
		/// </summary>
		public static void CommitPlayerStorageContainer()
		{
			if (HasValidPlayerStorage)
			{
				if (playerStorageContainer != null && !playerStorageContainer.IsDisposed)
				{
					playerStorageContainer.Dispose();
					playerStorageContainer = null;
				}
			}
		}

		/// <summary>
		/// Release the player's storage container.
		/// </summary>
		public static void ReleasePlayerStorageContainer()
		{
			// The container is committed before the device is cleared, because after that
			// HasValidPlayerStorage is false and the commit would be skipped.
			CommitPlayerStorageContainer();
			
			playerStorageDevice = null;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public CaveInGame()
		{
			preferredWindowWidth = FixedDrawingWidth;
			preferredWindowHeight = FixedDrawingHeight;

			enableDrawScaling = false;

			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = preferredWindowWidth;
			graphics.PreferredBackBufferHeight = preferredWindowHeight;
			graphics.PreparingDeviceSettings += new EventHandler<PreparingDeviceSettingsEventArgs>(PreparingDeviceSettings);
			IsFixedTimeStep = FixedTimeSteps;
				
			Content.RootDirectory = "Content";

	        // Allow the component to communicate with the player's console
            Components.Add(new GamerServicesComponent(this));
			
			// game state
			gameData = new GameData(this);
			optionsData = new OptionsData();
			stringTable = new StringTable();
		}

		// Destructor
		~CaveInGame()
		{
			// Make sure we've commited before exiting
			CommitStorageContainer();
		}

		private void PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
		{
			// When drawing is scaled, the back buffer has no depth buffer of its own; the
			// off-screen depth buffer created in LoadGraphicsContent is used instead.
			e.GraphicsDeviceInformation.PresentationParameters.EnableAutoDepthStencil = !enableDrawScaling;
		}

		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			base.Initialize();

			currentPlatform = Environment.OSVersion.Platform;
			
			Sound.Initialize();

			Window.Title = Settings.WindowTitle;
		}

		/// <summary>
		/// This method is called once to start the game.
		/// GameDevice will have been initialized by this point.
		/// </summary>
		protected override void BeginRun()
		{
			currentScreen = new XNAScreen(this);
			currentScreen.OnEnterScreen(null);

			// Setup the camera and scene
            float fov = (float)Math.PI * 0.25f;
            float aspectRatio = 16.0f / 9.0f;
            float viewDistance = 10f;
            float fadeDistance = 2000f;
            camera = new Camera(
                fov,
                aspectRatio,
                viewDistance,
                fadeDistance);
			
			base.BeginRun();
		}
		
		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			// get our timespans!
			TimeSpan elapsed = gameTime.ElapsedGameTime;
			TimeSpan total = gameTime.TotalGameTime;
			
			// 40/1000 = 0.04 = one frame at 25fps
            float fTime = (float)elapsed.TotalSeconds;
			
#region KeyboardInput
			keyState = Keyboard.GetState();
			XInputHelper.Update(this, keyState);
#endregion

			// Update any screens
			if(null != currentScreen)
			{
				// Screens get at most 100 ms per update, so a long stall cannot make entities jump
				// or tunnel through colliders. base.Update still receives the real time.
				TimeSpan timeSpan = gameTime.ElapsedGameTime;
				// check for a sudden in-elapsed time!!
				if(fTime > 0.1f)
				{
					timeSpan = new TimeSpan(0,0,0,0,100);
				}
				
				// we only draw ONE screen at a time!
				Screen newScreen = currentScreen.Update(total, timeSpan);
				
				// but another screen has been picked?
				if(newScreen != null && newScreen != currentScreen)
				{
					// we leave the current screen!
					Screen oldScreen = currentScreen;
					if(null != currentScreen)
					{
						currentScreen.OnExitScreen(newScreen);
					}

					// we entered a new screen!
					currentScreen = newScreen;
					if(null != currentScreen)
					{
						currentScreen.OnEnterScreen(oldScreen);
					}
				}
			}
			
			// update the game sounds
			Sound.Update();
			
            base.Update(gameTime);
		}

		/// <summary>
		/// This is called before the game draws itself.
		/// </summary>
		protected override bool BeginDraw()
		{
			if (!base.BeginDraw())
			{
				return false;
			}

			BeginDrawScaling();

			return true;
		}
		
		/// <summary>
		/// This is called when the game should draw itself.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Draw(GameTime gameTime)
		{
			// Only depth is cleared here; each screen is expected to cover the whole color buffer.
			graphics.GraphicsDevice.Clear(ClearOptions.DepthBuffer, Color.CornflowerBlue, 1.0f, 0);

			
			// draw the current screen manager
			if (null != currentScreen)
			{
				currentScreen.Render();
			}

			base.Draw(gameTime);
		}
		
		protected override void EndDraw()
		{
			EndDrawScaling();
			
			base.EndDraw();
		}

		/// <summary>
		/// MonoGame calls no LoadGraphicsContent; this loads all content through it, as XNA did.
		/// </summary>
		protected override void LoadContent()
		{
			base.LoadContent();
			LoadGraphicsContent(true);
		}

		/// <summary>
		/// MonoGame calls no UnloadGraphicsContent; this unloads all content through it, as XNA did.
		/// </summary>
		protected override void UnloadContent()
		{
			UnloadGraphicsContent(true);
			base.UnloadContent();
		}

		/// <summary>
		/// Load the data
		/// </summary>
		/// <param name="loadAllContent">Load all content</param>
		[Obsolete()]
		protected void LoadGraphicsContent (bool loadAllContent)
		{

            if (loadAllContent)
            {
				contentManager = new ContentManager(Services);

                // Inform screens that we are loading content
				if (null != currentScreen)
				{
                	currentScreen.OnCreateDevice();
				}
				Font.Init(this);
            }

			// Render targets are recreated on every device load or reset, because they are lost
			// along with the device.
			if (enableDrawScaling == true)
			{
				PresentationParameters p = graphics.GraphicsDevice.PresentationParameters;
				drawBuffer = new RenderTarget2D(graphics.GraphicsDevice,
					FixedDrawingWidth, FixedDrawingHeight, false, SurfaceFormat.Color,
					DepthFormat.Depth24Stencil8, p.MultiSampleCount, RenderTargetUsage.DiscardContents);
				drawDepthBuffer = new DepthStencilBuffer(graphics.GraphicsDevice,
					FixedDrawingWidth, FixedDrawingHeight, p.AutoDepthStencilFormat,
					p.MultiSampleType, p.MultiSampleQuality);
				spriteBatch = new SpriteBatch(graphics.GraphicsDevice);
			}

            

            // Inform the screen that it is entered twice to resize
			if (null != currentScreen)
			{
	            // Exiting and then re-entering the same screen makes it rebuild anything that
	            // depends on the screen size or device.
	            currentScreen.OnExitScreen(currentScreen);
	            currentScreen.OnEnterScreen(currentScreen);
	        }
		}
		
		/// <summary>
		/// Release the data
		/// </summary>
		/// <param name="unloadAllContent">Unload all content</param>
		[Obsolete()]
		protected void UnloadGraphicsContent(bool unloadAllContent)
		{

            if (unloadAllContent)
            {
				
				contentManager.Dispose();
                contentManager = null;

				// Release the font data.
                Font.Dispose();
            }

            if (drawDepthBuffer != null)
			{
				drawDepthBuffer.Dispose();
				drawDepthBuffer = null;
			}

			if (drawBuffer != null)
			{
				drawBuffer.Dispose();
				drawBuffer = null;
			}
			
			if (spriteBatch != null)
			{
				spriteBatch.Dispose();
				spriteBatch = null;
			}
		}

		/// <summary>
		/// Change the window style
		/// </summary>
		private void ToggleFullScreen()
		{
			PresentationParameters p = graphics.GraphicsDevice.PresentationParameters;
			if (p.IsFullScreen)
			{
				graphics.PreferredBackBufferWidth = preferredWindowWidth;
				graphics.PreferredBackBufferHeight = preferredWindowHeight;
			}
			else
			{
				GraphicsAdapter graphicsAdapter = graphics.GraphicsDevice.CreationParameters.Adapter;
				graphics.PreferredBackBufferWidth = graphicsAdapter.CurrentDisplayMode.Width;
				graphics.PreferredBackBufferHeight = graphicsAdapter.CurrentDisplayMode.Height;
			}
			// The back buffer size is set before toggling. Going windowed restores the preferred
			// size, while going full screen uses the desktop display mode.
			graphics.ToggleFullScreen();
			
			if (null != currentScreen)
			{
				currentScreen.OnExitScreen(currentScreen);
				currentScreen.OnEnterScreen(currentScreen);	
			}
		}

		/// <summary>
		/// Method called for before each draw
		/// </summary>
		void BeginDrawScaling()
		{
			if (enableDrawScaling == true && drawBuffer != null)
			{
				
				graphics.GraphicsDevice.SetRenderTarget(0, drawBuffer);
				graphics.GraphicsDevice.DepthStencilBuffer = drawDepthBuffer;
			}
		}

		/// <summary>
		/// Method called after each draw
		/// </summary>
		void EndDrawScaling()
		{
			if (enableDrawScaling == false || drawBuffer == null)
			{
				return;
			}

			graphics.GraphicsDevice.DepthStencilBuffer = null;
			graphics.GraphicsDevice.SetRenderTarget(0, null);

			PresentationParameters p = graphics.GraphicsDevice.PresentationParameters;

			// The fixed 1280x720 image is letterboxed or pillarboxed to fit the screen. For
			// example, on 1280x1024, 1280/(16/9) gives 720 rows, placed at top (1024-720)/2 = 152.
			float screenAspect = (float)p.BackBufferWidth / (float)p.BackBufferHeight;
			float gameAspect = (float)FixedDrawingWidth / (float)FixedDrawingHeight;
			Rectangle destination;
			if (screenAspect <= gameAspect)
			{
				int scaledHeight = (int)(((float)p.BackBufferWidth / gameAspect) + 0.5f);
				int top = (p.BackBufferHeight - scaledHeight) / 2;
				destination = new Rectangle(0, top, p.BackBufferWidth, scaledHeight);
			}
			else
			{
				int scaledWidth = (int)(((float)p.BackBufferHeight * gameAspect) + 0.5f);
				int left = (p.BackBufferWidth - scaledWidth) / 2;
				destination = new Rectangle(left, 0, scaledWidth, p.BackBufferHeight);
			}

			// Clearing to black fills the bars around the scaled image.
			graphics.GraphicsDevice.Clear(ClearOptions.Target, Color.Black, 1.0f, 0);
			spriteBatch.Begin(SpriteBlendMode.None, SpriteSortMode.Deferred, SaveStateMode.None);
			spriteBatch.Draw(drawBuffer.GetTexture(), destination, Color.White);
			spriteBatch.End();
		}
	}
}
