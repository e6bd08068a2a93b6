/*
 * Shows the high score table over a 3D cave scene with a waving miner model lit by a point light
 * that casts cube-map shadows. When the previous screen is not one of the three menus, entry
 * records the last game's score from SaveData. It either asks for a name through the keyboard
 * guide, with GetText adding the entry when input ends, or adds the entry at once. Update advances
 * the animation and blink timers and turns button presses into a return to a menu or a
 * reset-scores YesNoMenu, whose "ResetScores" event reaches OnResetScores. Render draws six shadow
 * faces, then the scene, then the rows built by BuildHighScoreStrings. The shadow targets are made
 * on entry and on device creation, disposed on exit, and remade in Render if found disposed.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SkinnedModel;

namespace CaveIn
{
    public class TopScoreScreen : Screen
    {
        /// <summary>
        /// Used twice: a score gets a name prompt only when CheckScore returns a value below it,
        /// and DrawResults sizes the row box from this many rows.
        /// </summary>
        private const int k_iMaxScoresToShow = 8;
        
        private float timeLeft = 10.0f;
        private CaveData m_caveData;
        private CaveShape m_caveShape;
        private EntityRenderer m_entityRenderer;

        public TopScoreScreen(Game game)
            : base(game)
		{
		}

        Texture2D m_texBkg;
        Texture2D m_texRock;

        float m_fParam = 0;

        /// <summary>
        /// Light radius, rewritten every Update to 400 plus a small cosine wobble.
        /// </summary>
        float radius = 300.0f;
        float flux;
        float animTime;

        TimeSpan lastTimeSpan;

        /// <summary>
        /// The cube target and depth buffer belong to this screen; shadowmap is the texture taken
        /// from the cube after the six faces are drawn and handed to the scene renderers.
        /// </summary>
        RenderTargetCube shadowRenderTarget;
        DepthStencilBuffer shadowDepthStencilBuffer;
        TextureCube shadowmap;

        
        EntityDesc minerdesc;

        Model currentModel;
        SkinningData skinningData;

        /// <summary>
        /// Render advances the player by lastTimeSpan, the elapsed time stored by the latest
        /// Update.
        /// </summary>
        AnimationPlayer animationPlayer;
        AnimationClip clip;

        Texture2D m_texMiner1;
        Texture2D m_texMiner2;
        Texture2D m_texMiner3;

        /// <summary>
        /// -1 matches no row, so nothing blinks; otherwise it holds the row index returned by
        /// AddScoreEntry.
        /// </summary>
        int m_iHighScoreEntry = -1;

        /// <summary>
        /// m_bFlasher is toggled by Update whenever the countdown in m_fFlasher reaches zero.
        /// </summary>
        bool m_bFlasher;
        float m_fFlasher;

        /// <summary>
        /// Indices read here: 0 title, 2 label beside the X icon, 3 to 5 reset question and
        /// answers, 6 default name, 7 and 8 keyboard guide title and description.
        /// </summary>
        string[] s_strMenu = new string[] {
            CaveInGame.StringTable[58], CaveInGame.StringTable[29], 
            CaveInGame.StringTable[61], CaveInGame.StringTable[62] + "\n" + CaveInGame.StringTable[91],
            CaveInGame.StringTable[18], CaveInGame.StringTable[19],
            CaveInGame.StringTable[75], CaveInGame.StringTable[80], CaveInGame.StringTable[81],
        };

        /// <summary>
        /// Twelve preformatted rows filled by BuildHighScoreStrings; slot i is HighScoreList entry
        /// i.
        /// </summary>
        string[] m_strEntries = new string[] { "", "", "", "", "", "", "", "", "", "", "", "" };

        /// <summary>
        /// Makes a single-channel cube target and a matching depth buffer, both
        /// CaveInGame.shadowMapSize on a side, for the shadow pass in Render.
        /// </summary>
        internal void InitShadowMaps()
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice graphics = graphicsDeviceService.GraphicsDevice;

            // The targets of an earlier call are released before new ones are made.
            if (shadowRenderTarget != null)
            {
                shadowRenderTarget.Dispose();
                shadowDepthStencilBuffer.Dispose();
            }
            shadowRenderTarget = new RenderTargetCube(graphics, CaveInGame.shadowMapSize, false, SurfaceFormat.Single, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.PreserveContents);
            shadowDepthStencilBuffer = new DepthStencilBuffer(graphics, CaveInGame.shadowMapSize, CaveInGame.shadowMapSize, DepthFormat.Depth24Stencil8);
        }

        /// <summary>
        /// A new device needs new shadow targets, so they are rebuilt before the base handler runs.
        /// </summary>
        public override void OnCreateDevice()
        {
            InitShadowMaps();

            base.OnCreateDevice();
        }

        /// <summary>
        /// Opens the keyboard guide for player one with the given name as starting text; GetText
        /// runs when the guide closes.
        /// </summary>
        private void RequestText(string name)
        {
            string Tagline = s_strMenu[7];
            string Description = s_strMenu[8];

            stateObj = "GetText for Input PlayerOne";
            Guide.BeginShowKeyboardInput(PlayerIndex.One, Tagline, Description, name, new AsyncCallback(GetText), stateObj);
        }

        /// <summary>
        /// Runs as the keyboard guide's callback once input ends; it adds the entry under the typed
        /// text, saves the table and rebuilds the strings so the new row can blink.
        /// </summary>
        private void GetText(IAsyncResult result)
        {
            string EnteredText = Guide.EndShowKeyboardInput(result);


            SaveData save = CaveInGame.GameData.SaveData;

            // Player is 2 for a two-player game, else the selected player index; play time is cut
            // to a whole number before storing.
            m_iHighScoreEntry = CaveInGame.HighScoreTable.AddScoreEntry(EnteredText, (CaveInGame.GameData.TwoPlayers ? 2 : save.iPlayerSelected), save.iScore, (int)save.fTotalPlaytime);
            (GameInstance as CaveInGame).SaveHighScoreTable();

            BuildHighScoreStrings();
        }

        bool m_bCameFromGame = false;
        bool m_bCameFromSPMenu = false;

        object stateObj;

        /// <summary>
        /// Loads textures, the cave from Maps/TopScore.txt, the renderer, shadow targets and the
        /// miner model again on every entry.
        /// </summary>
        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\white");
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");

            m_caveData = new CaveData();
            m_caveData.Load("Maps/TopScore.txt", false);
            m_caveShape = new CaveShape(GameInstance, m_caveData);

            m_entityRenderer = new EntityRenderer(GameInstance);

            InitShadowMaps();

            minerdesc = new EntityDesc();

            currentModel = CaveInGame.ContentManager.Load<Model>(CaveInGame.Settings.MediaPath + "Models/Miner");

            skinningData = currentModel.Tag as SkinningData;

            // The animation player needs the model's SkinningData tag, so a model without one
            // stops entry here.
            if (skinningData == null)
            {
                throw new InvalidOperationException
                    ("This model does not contain a SkinningData tag.");
            }

            animationPlayer = new AnimationPlayer(skinningData);
            animationPlayer.AnimationSpeed = 2.0;

            // The "Wave" clip is started looping unless it is already the current clip.
            clip = skinningData.AnimationClips["Wave"];

            if (animationPlayer.CurrentClip != clip)
            {
                animationPlayer.StartClip(clip, true);
            }

            m_texMiner1 = CaveInTextureSet.LoadTexture("UI\\Player_Red");
            m_texMiner2 = CaveInTextureSet.LoadTexture("UI\\Player_Blue");
            m_texMiner3 = CaveInTextureSet.LoadTexture("UI\\Player_Coop");

            // Arriving from the main, single-player or multiplayer menu only views the table; any
            // other previous screen counts as the end of a game.
            if (!(prevScreen is MainMenuScreen) &&
                !(prevScreen is SPMenuScreen) &&
                !(prevScreen is MPMenuScreen))
            {
                SaveData save = CaveInGame.GameData.SaveData;

                // With no signed-in gamer or a guest, the default name s_strMenu[6] is used;
                // otherwise the gamertag.
                if (Gamer.SignedInGamers[Screen.GetActivePlayerIndex()] == null || Gamer.SignedInGamers[Screen.GetActivePlayerIndex()].IsGuest)
                {
                    // On the prompt path nothing is added here; GetText adds and saves the entry
                    // once input ends.
                    if (CaveInGame.HighScoreTable.CheckScore(save.iScore) < k_iMaxScoresToShow)
                    {
                        RequestText(s_strMenu[6]);
                    }
                    else
                    {
                        // Without a prompt the entry is added straight away, and its index is kept
                        // so DrawResults can blink it.
                        m_iHighScoreEntry = CaveInGame.HighScoreTable.AddScoreEntry(s_strMenu[6], (CaveInGame.GameData.TwoPlayers ? 2 : save.iPlayerSelected), save.iScore, (int)save.fTotalPlaytime);
                    }
                }
                else
                {
                     string name = Gamer.SignedInGamers[Screen.GetActivePlayerIndex()].Gamertag;

                     if (CaveInGame.HighScoreTable.CheckScore(save.iScore) < k_iMaxScoresToShow)
                     {
                         RequestText(name);
                     }
                     else
                     {
                         m_iHighScoreEntry = CaveInGame.HighScoreTable.AddScoreEntry(name, (CaveInGame.GameData.TwoPlayers ? 2 : save.iPlayerSelected), save.iScore, (int)save.fTotalPlaytime);
                     }
                }

                (GameInstance as CaveInGame).SaveHighScoreTable();
                m_bCameFromGame = true;
            }
            else
            {
                // This flag picks which menu Back returns to.
                if (prevScreen is SPMenuScreen)
                {
                    m_bCameFromSPMenu = true;
                }
                else
                {
                    m_bCameFromSPMenu = false;
                }

                m_bCameFromGame = false;
            }

            // Built now for display; on the prompt path GetText builds them again after adding the
            // entry.
            BuildHighScoreStrings();

            // Listens for the event name that the reset YesNoMenu in Update is given.
            CaveInGame.GameData.RegisterEvent("ResetScores", new EventHandler(OnResetScores));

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

            CaveInGame.GameData.UnregisterEvent("ResetScores", new EventHandler(OnResetScores));

            base.OnExitScreen(nextScreen);
        }

        /// <summary>
        /// Handles the reset question's answer; on yes the table gets CreateFakeEntries, is saved,
        /// the blink is cleared with -1 and the rows are rebuilt.
        /// </summary>
        public void OnResetScores(Event e)
        {
            EventYesNo myevent = e as EventYesNo;

            if (myevent.m_bYesNo)
            {
                CaveInGame.HighScoreTable.CreateFakeEntries();
                (GameInstance as CaveInGame).SaveHighScoreTable();
                m_iHighScoreEntry = -1;
                BuildHighScoreStrings();
            }
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float fElapsedTime = (float)elapsedTime.TotalSeconds;
            lastTimeSpan = elapsedTime;

            timeLeft -= fElapsedTime ;

            // 6π radians per second is three cycles a second, so radius below swings between 398
            // and 402; each while loop keeps its angle wrapped even when one frame's step passes
            // 2π.
            flux += MathHelper.Pi * fElapsedTime * 6.0f;
            while (flux > MathHelper.TwoPi)
            {
                flux -= MathHelper.TwoPi;
            }

            // 0.02π radians per second gives one full camera swing every 100 seconds.
            animTime += MathHelper.Pi * fElapsedTime * 0.02f;
            while (animTime > MathHelper.TwoPi)
            {
                animTime -= MathHelper.TwoPi;
            }

            radius = 400.0f;
            radius += ((float)Math.Cos(flux) * 2);

            // m_fParam runs one cycle per second.
            m_fParam += MathHelper.TwoPi*fElapsedTime;
            while (m_fParam > MathHelper.TwoPi)
            {
                m_fParam -= MathHelper.TwoPi;
            }

            // Toggling every 0.05 seconds keeps the blinking row lit for 0.05 seconds and dark for
            // 0.05 seconds.
            m_fFlasher -= fElapsedTime;

            if (m_fFlasher <= 0)
            {
                m_bFlasher = !m_bFlasher;
                m_fFlasher = 0.05f;
            }

            // With an overlay open the timers still run, but this screen's own input is skipped.
            if (overlay != null)
            {
                return base.Update(time, elapsedTime);
            }

            // Menu buttons count only in frames where no direction is held.
            if (!MenuRightPressed() &&
                !MenuLeftPressed() &&
                !MenuDownPressed() &&
                !MenuUpPressed())
            {
                if (MenuBackPressed())
                {
                    // Back does nothing after a game; otherwise it returns to the single-player or
                    // multiplayer menu.
                    if (!m_bCameFromGame)
                    {
                        if (m_bCameFromSPMenu)
                        {
                            return new SPMenuScreen(GameInstance);
                        }
                        else
                        {
                            return new MPMenuScreen(GameInstance);
                        }

                    }
                }
                else if (MenuSelectPressed() ||
                         MenuStartPressed())
                {
                    // Select or Start leaves only after a game, going to the menu matching the
                    // survival mode or to the main menu.
                    if (m_bCameFromGame)
                    {
                        if (CaveInGame.GameData.IsSurvivalModeSinglePlayer())
                        {
                            return new SPMenuScreen(GameInstance);
                        }
                        else if (CaveInGame.GameData.IsSurvivalModeMultiplayer())
                        {
                            return new MPMenuScreen(GameInstance);
                        }
                        else
                        {
                            return new MainMenuScreen(GameInstance);
                        }
                    }
                }
                else if (MenuFunction1Pressed())
                {
                    // The overlay asks s_strMenu[3] with answers 4 and 5 and raises "ResetScores",
                    // which OnResetScores handles.
                    SetOverlay(new YesNoMenu(GameInstance, this, s_strMenu[3], s_strMenu[4], s_strMenu[5], "ResetScores"));
                }
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice graphics = graphicsDeviceService.GraphicsDevice;
            Viewport viewport = graphics.Viewport;

            CaveInGame.Camera.LookAt = new Vector3(432.0f, 80.0f, 312.5f);
            CaveInGame.Camera.ViewPositionMin = new Vector3(-9999.0f, -9999.0f, -9999.0f);
            CaveInGame.Camera.ViewPositionMax = new Vector3(9999.0f, 9999.0f, 9999.0f);

            // The camera swings along x from 288 to 576 at height 150 and z 432, always facing
            // (432, 80, 312.5).
            CaveInGame.Camera.ViewPosition = new Vector3(432.0f+((float)Math.Cos(animTime))*72.0f*2.0f, 150.0f, 432.0f);
            
            // A light is made each frame at the look-at point, registered with OnAddToWorld and
            // removed with OnRemoveFromWorld after the scene is drawn.
            EntityDesc lightDesc = new EntityDesc();
            Light light = new Light(lightDesc);

            light.Color = Color.White;
            light.AmbientColor = Color.White;
            light.Radius = radius;
            light.Transform.Position = CaveInGame.Camera.LookAt;
            light.Priority = 100;
            light.OnAddToWorld();

            Transform t = new Transform();
            t.Position = new Vector3(432.0f, 0.0f, 288.0f);
            t.Scale = new Vector3(0.333f, 0.333f, 0.333f);
            Matrix m = t.Matrix;
            // Speed is set to 1.0 before every update; the matrix places the miner at (432, 0,
            // 288) at one third scale.
            animationPlayer.AnimationSpeed = 1.0;
            animationPlayer.Update(lastTimeSpan, true, m);

            // Render the skinned mesh.
            Matrix[] bones = animationPlayer.GetSkinTransforms();
            
            // The miner is queued with its bone palette so both the shadow pass and the scene pass
            // draw it.
            m_entityRenderer.AddRenderTask(RenderTypes.Miner, minerdesc, bones);

            // Recreates the targets when they were disposed, as OnExitScreen does.
            if (shadowDepthStencilBuffer.IsDisposed == true)
            {
                InitShadowMaps();
            }

            graphics.RenderState.AlphaTestEnable = false;
            graphics.RenderState.AlphaBlendEnable = false;

            graphics.RenderState.DepthBufferEnable = true;
            graphics.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
            graphics.RenderState.CullMode = CullMode.CullCounterClockwiseFace;

            graphics.RenderState.DepthBufferWriteEnable = true;

            // The shadow pass runs only with a registered light and uses the position and radius
            // of Light.Lights[0].
            if (Light.Lights.Count > 0)
            {
                // The current target and depth buffer are kept to restore after the pass; the cast
                // gives null unless the target is a RenderTarget2D, and setting null selects the
                // back buffer.
                RenderTarget2D prevRenderTarget = graphics.GetRenderTarget(0) as RenderTarget2D;
                DepthStencilBuffer prevDepthStencilBuffer = graphics.DepthStencilBuffer;

                graphics.DepthStencilBuffer = shadowDepthStencilBuffer;

                viewport.X = 0;
                viewport.Y = 0;
                viewport.Width = CaveInGame.shadowMapSize;
                viewport.Height = CaveInGame.shadowMapSize;

                graphics.Viewport = viewport;

                // A 90 degree field with aspect 1 makes the six faces cover every direction around
                // the light, from 1 to 600 units.
                Matrix proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1.0f, 1.0f, 600.0f);

                Matrix view = Matrix.Identity;

                Vector3 look = Vector3.Zero;
                Vector3 upVector = Vector3.Zero;

                // The loop relies on the enum running from PositiveX to NegativeZ to visit all six
                // faces.
                for (CubeMapFace cubeMapFace = CubeMapFace.PositiveX; cubeMapFace <= CubeMapFace.NegativeZ; cubeMapFace++)
                {
                    switch (cubeMapFace)
                    {
                        case CubeMapFace.PositiveX: look = Vector3.UnitX; upVector = new Vector3(0, 1, 0); break;
                        case CubeMapFace.NegativeX: look = -Vector3.UnitX; upVector = new Vector3(0, 1, 0); break;

                        case CubeMapFace.PositiveZ: look = Vector3.UnitZ; upVector = new Vector3(0, 1, 0); break;
                        case CubeMapFace.NegativeZ: look = -Vector3.UnitZ; upVector = new Vector3(0, 1, 0); break;

                        // The Y faces take a z up vector because a y up vector would be parallel
                        // to their look direction.
                        case CubeMapFace.PositiveY: look = Vector3.UnitY; upVector = new Vector3(0, 0, -1); break;
                        case CubeMapFace.NegativeY: look = -Vector3.UnitY; upVector = new Vector3(0, 0, 1); break;
                    }

                    view = Matrix.CreateLookAt(Light.Lights[0].Transform.Position, Light.Lights[0].Transform.Position + look, upVector);
                    // M41 is negated for every face; X faces then negate the third row and Y faces
                    // fall through to the Z case and negate the first row.
                    view.M41 = view.M41 * -1;
                    switch (cubeMapFace)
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
                    }


                    // The render target is set to null before the next face is bound.
                    graphics.SetRenderTarget(0, null);

                    graphics.SetRenderTarget(0, shadowRenderTarget, cubeMapFace);

                    // Each face starts at white, which reads as 1.0 in a Single target, with depth
                    // cleared to 1.0.
                    graphics.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.White, 1.0f, 0);

                    viewport.X = 0;
                    viewport.Y = 0;
                    viewport.Width = CaveInGame.shadowMapSize;
                    viewport.Height = CaveInGame.shadowMapSize;

                    graphics.Viewport = viewport;

                    // Cave and queued entities are drawn into the face using the light's radius.
                    m_caveShape.RenderShadow(view, proj, Light.Lights[0].Radius);

                    m_entityRenderer.RenderShadows(view, proj, Light.Lights[0].Radius);

                }

                graphics.DepthStencilBuffer = prevDepthStencilBuffer;
                graphics.SetRenderTarget(0, prevRenderTarget);

                // Taken only after a shadow pass; without lights shadowmap keeps its earlier
                // value.
                shadowmap = shadowRenderTarget.GetTexture();

            }


            // Back to the fixed full drawing area for the visible scene.
            viewport.X = 0;
            viewport.Y = 0;
            viewport.Width = CaveInGame.FixedDrawingWidth;
            viewport.Height = CaveInGame.FixedDrawingHeight;

            graphics.Viewport = viewport;

            graphics.Clear(ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1.0f, 0);

            m_caveShape.Render(shadowmap);
            m_entityRenderer.Render(shadowmap);

            light.OnRemoveFromWorld();

            // With an overlay open the title, rows and button hints are skipped.
            if (overlay != null)
            {
                base.Render();
                return;
            }

            graphics.RenderState.DepthBufferWriteEnable = false;
            graphics.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Font.Begin();

            Font.Draw(FontStyle.CaveDefault64, 640, SafeArea.Y, s_strMenu[0], FontFlags.Center);

            DrawResults();

            // Hints are laid right to left from the safe area's bottom-right corner: each label's
            // width is subtracted, then 48 pixels for its icon. A 100-pixel label puts the label
            // 116 pixels left of the right edge and its icon at 164.
            int iX = SafeArea.X + SafeArea.Width-16;
            int iY = SafeArea.Y + SafeArea.Height - 32;

            Rectangle rect = new Rectangle();

            if (m_bCameFromGame)
            {
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[57], ref rect);
                iX -= rect.Width;

                // After a game the label is drawn 8 pixels lower than its icon.
                Font.Draw(FontStyle.Adventure16, iX, iY + 8, CaveInGame.StringTable[57], FontFlags.Left);
                iX -= 48;
                Font.Draw(FontStyle.Icons, iX, iY, "A", FontFlags.Left);

            }
            else
            {
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rect);
                iX -= rect.Width;

                Font.Draw(FontStyle.Adventure16, iX, iY, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
                iX -= 48;
                Font.Draw(FontStyle.Icons, iX, iY, "B", FontFlags.Left);
            }

            // The X hint for resetting is always shown, left of the A or B pair.
            iX -= 48;
            Font.CalcTextRect(FontStyle.Adventure16, s_strMenu[2], ref rect);
            iX -= rect.Width;

            Font.Draw(FontStyle.Adventure16, iX, iY, s_strMenu[2], FontFlags.Left);
            iX -= 48;
            Font.Draw(FontStyle.Icons, iX, iY, "X", FontFlags.Left);

            SpriteBatch.End();

            Font.End();

            base.Render();
        }

        /// <summary>
        /// Turns each HighScoreList entry into a row in m_strEntries, indexed by list position.
        /// </summary>
        private void BuildHighScoreStrings()
        {
            int iIndex = 0;

            foreach (HighScoreTable.HighScoreEntry entry in CaveInGame.HighScoreTable.HighScoreList)
            {
                // Names are uppercased and forced to exactly eight characters, so "Bob" becomes
                // "BOB" plus five spaces and longer names are cut; a null name shows s_strMenu[6].
                string name = entry.PlayerName == null ? s_strMenu[6] : entry.PlayerName.ToUpper();
                name = name.PadRight(8);
                name = name.Substring(0, 8);


                // The row at index MaxHighScores gets "XX." instead of a rank; ranks below ten get
                // a leading space. Index 0, score 1234, name "Bob" gives " 1. BOB      000001234 -
                // " plus the time string; :S8 and :S have no effect on strings, so the width comes
                // from PadRight and Substring.
                if (iIndex == HighScoreTable.MaxHighScores)
                {
                    m_strEntries[iIndex] = string.Format("XX. {3:S8} {1:D9} - {2:S}", iIndex + 1, entry.Score, Utils.BuildTimeString(entry.PlayTime), name);
                }
                else if (iIndex < 10)
                {
                    m_strEntries[iIndex] = string.Format(" {0:D}. {3:S8} {1:D9} - {2:S}", iIndex + 1, entry.Score, Utils.BuildTimeString(entry.PlayTime), name);
                }
                else
                {
                    m_strEntries[iIndex] = string.Format("{0:D2}. {3:S8} {1:D9} - {2:S}", iIndex + 1, entry.Score, Utils.BuildTimeString(entry.PlayTime), name);
                }
                iIndex++;
            }
        }

        /// <summary>
        /// Indices outside 0 to 12 return an empty string. The array holds twelve entries (0 to
        /// 11), so the guard lets 12 through; DrawResults asks only for rows 0 to 8.
        /// </summary>
        private string GetHighScoreString(int iEntry)
        {
            if (iEntry < 0 || iEntry > 12)
            {
                return "";
            }

            return m_strEntries[iEntry];
        }

        /// <summary>
        /// Draws each row as a tinted box, a colored score line and a player icon, centred on x
        /// 640.
        /// </summary>
        private void DrawResults()
        {
            Rectangle TextSize = new Rectangle(0,0,0,0);

            int iBlinkEntry = m_iHighScoreEntry;


            int i = 0;

            // Calculate how Big the Name Box Should Be.
            for (i = 0; i < k_iMaxScoresToShow; i++)
            {
                Rectangle rect;
                rect = new Rectangle();
                string s = GetHighScoreString(i);
                Font.CalcTextRect(FontStyle.CaveDefault, s, ref rect);
                TextSize.Width = Math.Max(TextSize.Width, rect.Width);
                TextSize.Height = Math.Max(TextSize.Height, rect.Height);
            }

            // The loop includes index MaxHighScores, but that extra row is drawn only when it is
            // the entry being blinked.
            for (i = 0; i <= HighScoreTable.MaxHighScores; i++)
            {
                if (iBlinkEntry != HighScoreTable.MaxHighScores && i == HighScoreTable.MaxHighScores)
                {
                    continue;
                }
                
                HighScoreTable.HighScoreEntry entry = CaveInGame.HighScoreTable.HighScoreList[i];

                string scoreEntry = GetHighScoreString(i);

                FontStyle style = FontStyle.CaveDefaultGrey32;
                
                // Only the blink row switches to the CaveDefault style, and only while m_bFlasher
                // is set.
                if (iBlinkEntry == i)
                {
                    if (m_bFlasher)
                    {
                        style = FontStyle.CaveDefault;
                    }
                }

                // Rows are 50 pixels apart, so row 2 sits at SafeArea.Y + 196; its box starts 9
                // pixels higher and is 18 pixels taller than the text.
                int iPosY = SafeArea.Y + 96 + 50*i;

                Vector4 boxColor = new Vector4(0.0f, 0.0f, 0.1f, 0.25f);

                // Player 0 rows get a red tint, all others blue, both at alpha 0.25.
                if (entry.Player == 0)
                {
                    boxColor = new Vector4(0.1f, 0.0f, 0.0f, 0.25f);
                }

                Color color = new Color(boxColor);

                // The box is 200 pixels wider than the widest measured row, leaving 100 pixels
                // each side of the text.
                SpriteBatch.Draw(m_texBkg, new Rectangle(640 - (TextSize.Width +200) / 2, iPosY-9, TextSize.Width +200, TextSize.Height + 18), null, color);

                Color foreColor = Color.White;

                // The top three rows get their own colors; the rest stay white.
                switch (i)
                {
                    case 0: foreColor = Color.Gold;
                        break;
                    case 1: foreColor = Color.CadetBlue;
                        break;
                    case 2: foreColor = Color.SandyBrown;
                        break;
                }

                Font.Draw(style, 640 - TextSize.Width / 2, SafeArea.Y + 96 + 50 * i - 4, scoreEntry, foreColor.ToVector4(), FontFlags.Left);

                // A 32 by 32 icon sits 15 pixels left of where the text starts.
                Rectangle Minerrect = new Rectangle(640 - TextSize.Width / 2 - 15 - 32, iPosY, 32, 32);

                // Player 2, stored for two-player games, shows the co-op icon; values other than
                // 0, 1 and 2 draw no icon.
                switch (entry.Player)
                {
                    case 0: SpriteBatch.Draw(m_texMiner1, Minerrect, Color.White);
                        break;
                    case 1: SpriteBatch.Draw(m_texMiner2, Minerrect, Color.White);
                        break;
                    case 2: SpriteBatch.Draw(m_texMiner3, Minerrect, Color.White);
                        break;
                }
             }
        }
    }
}
