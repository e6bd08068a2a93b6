/*
 * Shows the two-player battle tally over a small lit 3D scene. On entry it loads a cave map, a
 * skinned miner model, textures and cube shadow targets; on exit it frees the cave shape and the
 * shadow targets. Each Update advances the timers behind the light pulse, the camera swing and the
 * flashing winner row, then reads menu input to leave, restart the battle or open a yes/no
 * overlay. Render queues two miners and a rock, draws a cube shadow map from the first light,
 * draws the scene, and then draws the win table and button hints. The overlay's answer comes back
 * through the "ResetScores" event, which is registered on entry and removed on exit.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;

namespace CaveIn
{
    public class BattleScoreScreen : Screen
    {
        const int k_iMaxScoresToShow = 8;
        /// <summary>
        /// Menu strings are read from the string table when the screen is constructed; indices 0,
        /// 2, 3 to 5, 7 and 8 are used below.
        /// </summary>
        private string[] s_strMenu = { CaveInGame.StringTable[156], CaveInGame.StringTable[29], CaveInGame.StringTable[159], CaveInGame.StringTable[160], CaveInGame.StringTable[18], CaveInGame.StringTable[19], CaveInGame.StringTable[75], CaveInGame.StringTable[80], CaveInGame.StringTable[81] }; 
        
        float                       timeLeft = 10;
        CaveData                    m_caveData;
        CaveShape                   m_caveShape;
        EntityRenderer              m_entityRenderer;

        Texture2D                   m_texBkg;
        Texture2D                   m_texRock;

        /// <summary>
        /// Phase that Update advances by one full turn per second and keeps within 0 to 2π.
        /// </summary>
        float                       m_fParam = 0f;

        /// <summary>
        /// Light radius. Update resets it to 400 each frame and then varies it by up to 2 with
        /// flux.
        /// </summary>
        float radius = 300;
        /// <summary>
        /// Light pulse phase. It advances 6π radians per second, which is three full cycles a
        /// second, and is kept within 0 to 2π.
        /// </summary>
        float flux;
        /// <summary>
        /// Camera swing phase. It advances 0.02π radians per second, so one full swing takes 100
        /// seconds.
        /// </summary>
        float animTime;
        /// <summary>
        /// Elapsed time of the last Update. Render uses it to advance the miner animation by
        /// exactly one frame.
        /// </summary>
        TimeSpan lastTimeSpan;

        RenderTargetCube shadowRenderTarget;
        DepthStencilBuffer shadowDepthStencilBuffer;
        /// <summary>
        /// Texture taken from the cube target after the shadow pass. If no light exists in a frame,
        /// it keeps the previous frame's value.
        /// </summary>
        TextureCube shadowmap;

        EntityDesc minerdesc;
        EntityDesc rockdesc;

        /// <summary>
        /// One model and one animation player drive both miners drawn by Render.
        /// </summary>
        Model currentModel;
        SkinningData skinningData;
        AnimationPlayer animationPlayer;
        AnimationClip clip;

        Texture2D m_texMiner1;
        Texture2D m_texMiner2;
        Texture2D m_texMiner3;

        /// <summary>
        /// Toggled every 0.05 s in Update. While it is true, the winning row switches font.
        /// </summary>
        bool m_bFlasher = false;
        float m_fFlasher = 0;

        /// <summary>
        /// Index returned by the high-score table for the name entered on the keyboard; it stays -1
        /// until then.
        /// </summary>
        int m_iHighScoreEntry = -1;

        /// <summary>
        /// False when the screen was entered from the multiplayer menu. When true, select or start
        /// restarts the battle and the A hint is shown.
        /// </summary>
        bool m_bCameFromGame = false;

        object stateObj;

        public BattleScoreScreen(Game game) : base(game)
        {
        }

        /// <summary>
        /// Creates a cube render target and a matching depth buffer, each CaveInGame.shadowMapSize
        /// on a side. They share the Depth24Stencil8 format and are always replaced and released as
        /// a pair.
        /// </summary>
        internal void InitShadowMaps()
        {

            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphicsDeviceService.GraphicsDevice;
            // The targets of an earlier call are released before new ones are made.
            if (shadowRenderTarget != null)
            {
                shadowRenderTarget.Dispose();
                shadowDepthStencilBuffer.Dispose();
            }
            //initialize the depth render target
            shadowRenderTarget = new RenderTargetCube(device, CaveInGame.shadowMapSize, false, SurfaceFormat.Single, DepthFormat.Depth24Stencil8, 0, RenderTargetUsage.DiscardContents);
            shadowDepthStencilBuffer = new DepthStencilBuffer(device, CaveInGame.shadowMapSize, CaveInGame.shadowMapSize, DepthFormat.Depth24Stencil8);
        }

        /// <summary>
        /// The shadow targets belong to the graphics device, so they are rebuilt whenever a device
        /// is created.
        /// </summary>
        public override void OnCreateDevice()
        {
            InitShadowMaps();
            base.OnCreateDevice();
        }

        /// <summary>
        /// Opens the on-screen keyboard for player one, with its title and default text taken from
        /// the menu strings. The reply arrives later in the GetText callback.
        /// </summary>
        private void RequestText(string name)
        {
            string title = s_strMenu[7];
            string dfltText = s_strMenu[8];
            stateObj = "GetText for Input PlayerOne";
            Guide.BeginShowKeyboardInput(PlayerIndex.One, title, dfltText, name, GetText, stateObj);
        }

        /// <summary>
        /// Ends the keyboard request and adds a high-score entry. The player field is 2 in
        /// two-player games and the selected player otherwise. Total play time is truncated to
        /// whole seconds, so 95.7 becomes 95.
        /// </summary>
        private void GetText(IAsyncResult result)
        {
            string text = Guide.EndShowKeyboardInput(result);
            
            SaveData saveData = CaveInGame.GameData.SaveData;
            
            m_iHighScoreEntry = CaveInGame.HighScoreTable.AddScoreEntry(text, (CaveInGame.GameData.TwoPlayers == true)? 2 : saveData.iPlayerSelected, saveData.iScore, (int)saveData.fTotalPlaytime);
            
            BuildScoreStrings();
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\white");
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");

            // Order matters here: the cave data must be loaded before CaveShape is built from it,
            // and the shadow targets must exist before Render first needs them.
            m_caveData = new CaveData();

            m_caveData.Load("Maps/BattleResults.txt", false);

            m_caveShape = new CaveShape(GameInstance, m_caveData);
            m_entityRenderer = new EntityRenderer(GameInstance);

            InitShadowMaps();

            minerdesc = new EntityDesc();
            rockdesc = new EntityDesc();
            rockdesc.iParam4 = 7;

            currentModel = CaveInGame.ContentManager.Load<Model>(CaveInGame.Settings.MediaPath + @"Models/Miner");
            // The model must carry SkinningData in its Tag. Without it, entering the screen
            // throws.
            skinningData = currentModel.Tag as SkinningData;
            if (skinningData == null)
                throw new InvalidOperationException("This model does not contain a SkinningData tag.");
            animationPlayer = new AnimationPlayer(skinningData);
            // Render sets the speed to 0.5 before every update, so this value never takes effect.
            animationPlayer.AnimationSpeed = 2.0;
            // The "Idle" clip must exist among the model's clips. It starts looping unless the
            // player is already on it.
            clip = skinningData.AnimationClips["Idle"];
            if (animationPlayer.CurrentClip != clip)
                animationPlayer.StartClip(clip, true);

            m_texMiner1 = CaveInTextureSet.LoadTexture("UI\\Player_Red");
            m_texMiner2 = CaveInTextureSet.LoadTexture("UI\\Player_Blue");
            m_texMiner3 = CaveInTextureSet.LoadTexture("UI\\Player_Coop");

            // if Came from Score or Intro
            if (prevScreen is MPMenuScreen)
                m_bCameFromGame = false;
            else
                m_bCameFromGame = true;

            BuildScoreStrings();

            // Pairs with the overlay opened in Update. It is unregistered in OnExitScreen, so the
            // handler does not outlive the screen.
            CaveInGame.GameData.RegisterEvent("ResetScores", OnResetScores);

            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            if (m_caveShape != null)
            {
                // The cave shape and the shadow targets are released here; the other resources
                // loaded on entry are not.
                m_caveShape.Dispose();
                m_caveShape = null;
            }
            // If Render runs after this, it sees the depth buffer as disposed and rebuilds both
            // targets.
            shadowRenderTarget.Dispose();
            shadowDepthStencilBuffer.Dispose();

            CaveInGame.GameData.UnregisterEvent("ResetScores", OnResetScores);
            
            base.OnExitScreen(nextScreen);
        }

        /// <summary>
        /// Handler for the yes/no overlay. Only a yes answer zeroes both win counters, and
        /// DrawResults shows the zeroes on the next frame.
        /// </summary>
        public void OnResetScores(Event e)
        {
            EventYesNo ev = e as EventYesNo;
            if (ev.m_bYesNo)
            {
                CaveInGame.GameData.Player1Wins = 0;
                CaveInGame.GameData.Player2Wins = 0;
            }
        }

        /// <summary>
        /// The timers advance every frame, even while an overlay is open. This screen's own input
        /// is read only when there is no overlay and no direction is pressed.
        /// </summary>
        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float fElapsedTime = (float)elapsedTime.TotalSeconds;

            lastTimeSpan = elapsedTime;

            timeLeft -= fElapsedTime;

            flux += MathHelper.Pi * fElapsedTime * 6;
            // Subtracting in a loop keeps the phase in range even after a long frame; for example,
            // a flux of 7.0 becomes about 0.72.
            while (flux > MathHelper.TwoPi) 
            {
                flux -= MathHelper.TwoPi;
            }

            animTime += MathHelper.Pi * fElapsedTime * 0.02f;
            while (animTime > MathHelper.TwoPi)
            {
                animTime -= MathHelper.TwoPi;
            }

            // The radius is rebuilt from 400 each frame, so the cosine offset never accumulates;
            // it stays between 398 and 402.
            radius = 400;
            radius += (float)Math.Cos(flux) * 2;

            m_fParam += (float)(MathHelper.TwoPi * fElapsedTime);
            while (m_fParam > MathHelper.TwoPi)
            {
                m_fParam -= MathHelper.TwoPi;
            }

            m_fFlasher -= fElapsedTime;
            // When the countdown reaches zero, the flag flips and the countdown restarts at 0.05
            // s. That gives ten on/off cycles a second.
            if (m_fFlasher <= 0.0f)
            {
                m_bFlasher = !m_bFlasher;
                m_fFlasher = 0.05f;
            }

            // While an overlay is open, this screen's own button checks are skipped.
            if (null != overlay)
            {
                return base.Update(time, elapsedTime);
            }

            if (!MenuRightPressed() && !MenuLeftPressed() && !MenuDownPressed() && !MenuUpPressed())
            {
                // Back always returns to the multiplayer menu. Function1 opens a yes/no overlay,
                // whose answer reaches OnResetScores through the "ResetScores" event.
                if (MenuBackPressed())
                    return new MPMenuScreen(GameInstance);
                else if(MenuSelectPressed() || MenuStartPressed())
                {
                    // Select and start restart the battle only after a game. When the screen was
                    // entered from the menu, they do nothing.
                    if (m_bCameFromGame)
                        return new BattleGameScreen(GameInstance);
                }
                else if (MenuFunction1Pressed())
                    SetOverlay(new YesNoMenu(GameInstance, this, s_strMenu[3], s_strMenu[4], s_strMenu[5], "ResetScores"));
            }
            return base.Update(time, elapsedTime);
        }

        /// <summary>
        /// Each call builds a temporary light, queues the miners and the rock, draws, and then
        /// removes the light. The light therefore exists only while this frame is drawn.
        /// </summary>
        public override void Render()
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphicsDeviceService.GraphicsDevice;

            Viewport viewport = device.Viewport;

            CaveInGame.Camera.LookAt = new Vector3(432.0f, 80.0f, 312.5f);
            CaveInGame.Camera.ViewPositionMin = new Vector3(-9999.0f, -9999.0f, -9999.0f);
            CaveInGame.Camera.ViewPositionMax = new Vector3(9999.0f, 9999.0f, 9999.0f);
            // The camera swings along x between 432 − 144 = 288 and 432 + 144 = 576 as animTime
            // goes round, at a fixed height of 150.
            CaveInGame.Camera.ViewPosition = new Vector3(432.0f + (float)Math.Cos(animTime) * 72.0f * 2.0f, 150.0f, 432.0f);

            EntityDesc ed = new EntityDesc();
            Light light = new Light(ed);
            light.Color = Color.White;
            light.AmbientColor = Color.White;
            light.Radius = radius;
            light.Transform.Position = CaveInGame.Camera.LookAt;
            light.Priority = 100;
            // Registered for this frame only; OnRemoveFromWorld near the end of Render undoes it.
            light.OnAddToWorld();

            Transform miner1Trans = new Transform();
            // The miners stand 54 units on either side of x = 432 (at 378 and 486), at one third
            // scale. They are turned by +π/2 and −π/2 so that they face each other.
            miner1Trans.Position = new Vector3(378.0f, 0.0f, 288.0f);
            miner1Trans.Scale = new Vector3(0.333f, 0.333f, 0.333f);
            miner1Trans.PreRotate(0.0f, MathHelper.PiOver2, 0.0f);
            Matrix world = miner1Trans.Matrix;
            animationPlayer.AnimationSpeed = 0.5;
            // The first update advances the clip by the last frame's time. The second miner uses
            // TimeSpan.Zero, so the shared player is not advanced twice and only the world matrix
            // changes.
            animationPlayer.Update(lastTimeSpan, true, world);


            // Render the skinned mesh.
            Matrix[] bones = animationPlayer.GetSkinTransforms();

            // Cloned so that each render task holds its own bone array, independent of later
            // updates to the shared player.
            Matrix[] pbones = bones.Clone() as Matrix[];
            m_entityRenderer.AddRenderTask(RenderTypes.Player1, minerdesc, pbones);


            Transform miner2Trans = new Transform();
            miner2Trans.Position = new Vector3(486.0f, 0.0f, 288.0f);
            miner2Trans.Scale = new Vector3(0.333f, 0.333f, 0.333f);
            miner2Trans.PreRotate(0.0f, -MathHelper.PiOver2, 0.0f);
            world = miner2Trans.Matrix;
            animationPlayer.AnimationSpeed = 0.5;
            animationPlayer.Update(TimeSpan.Zero, true, world);

            bones = animationPlayer.GetSkinTransforms();
            pbones = bones.Clone() as Matrix[];
            m_entityRenderer.AddRenderTask(RenderTypes.Player2, minerdesc, pbones);


            Transform rockTrans = new Transform();
            // The rock sits between the two miners, 32 units up.
            rockTrans.Position = new Vector3(432.0f, 32.0f, 288.0f);
            m_entityRenderer.AddRenderTask(RenderTypes.Rock, rockdesc, rockTrans.Matrix);

            // The targets are gone after OnExitScreen, so they are rebuilt here before the shadow
            // pass uses them.
            if (shadowDepthStencilBuffer.IsDisposed == true)
            {
                InitShadowMaps();
            }

            device.RenderState.AlphaTestEnable = false;
            device.RenderState.AlphaBlendEnable = false;

            //test for depth buffer
            device.RenderState.DepthBufferEnable = true;
            device.RenderState.DepthBufferFunction = CompareFunction.LessEqual;
            device.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            device.RenderState.DepthBufferWriteEnable = true;

            // The shadow pass uses only the first registered light, which need not be the one
            // created above.
            if (Light.Lights.Count > 0)
            {
                // The current target and depth buffer are saved so drawing can return to them
                // after the six faces.
                RenderTarget2D oldRT = device.GetRenderTarget(0) as RenderTarget2D;
                DepthStencilBuffer oldDepthStencilBuffer = device.DepthStencilBuffer;

                device.DepthStencilBuffer = shadowDepthStencilBuffer;
                viewport.X = 0;
                viewport.Y = 0;
                viewport.Width = CaveInGame.shadowMapSize;
                viewport.Height = CaveInGame.shadowMapSize;
                device.Viewport = viewport;

                // A 90° field of view with aspect 1 makes each face cover exactly one sixth of the
                // view around the light. Anything beyond 600 units is clipped.
                Matrix lightsProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 1, 1, 600);
                Matrix lightsViewMatrix = Matrix.Identity;

                // generate one image for every cubemap face
                Vector3 lightDirection = Vector3.Zero;
                Vector3 localUp = Vector3.Zero;
                // The loop runs over all six faces in the enum's order.
                for (CubeMapFace cubeMapFace = CubeMapFace.PositiveX; cubeMapFace <= CubeMapFace.NegativeZ; cubeMapFace++)
                {
                    switch (cubeMapFace)
                    {
                        case CubeMapFace.PositiveX:
                            lightDirection = Vector3.UnitX;
                            localUp = new Vector3(0.0f, 1.0f, 0.0f);
                            break;
                        case CubeMapFace.NegativeX:
                            lightDirection = -Vector3.UnitX;
                            localUp = new Vector3(0.0f, 1.0f, 0.0f);
                            break;
                        case CubeMapFace.PositiveZ:
                            lightDirection = Vector3.UnitZ;
                            localUp = new Vector3(0.0f, 1.0f, 0.0f);
                            break;
                        case CubeMapFace.NegativeZ:
                            lightDirection = -Vector3.UnitZ;
                            localUp = new Vector3(0.0f, 1.0f, 0.0f);
                            break;
                        case CubeMapFace.PositiveY:
                            lightDirection = Vector3.UnitY;
                            // For the ±Y faces the up vector cannot be the Y axis, because it
                            // would be parallel to the view direction, so ±Z is used instead.
                            localUp = new Vector3(0.0f, 0.0f, -1.0f);
                            break;
                        case CubeMapFace.NegativeY:
                            lightDirection = -Vector3.UnitY;
                            localUp = new Vector3(0.0f, 0.0f, 1.0f);
                            break;
                    }

                    lightsViewMatrix = Matrix.CreateLookAt(Light.Lights[0].Transform.Position, Light.Lights[0].Transform.Position + lightDirection, localUp);

                    // The x translation and one whole row of the view matrix are negated: the
                    // third row for the ±X faces and the first row for the rest. Each change
                    // mirrors the transform, which changes how that face image is oriented.
                    lightsViewMatrix.M41 = lightsViewMatrix.M41 * -1;
                    switch (cubeMapFace)
                    {
                        case CubeMapFace.PositiveX:
                        case CubeMapFace.NegativeX:
                            lightsViewMatrix.M31 = lightsViewMatrix.M31 * -1;
                            lightsViewMatrix.M32 = lightsViewMatrix.M32 * -1;
                            lightsViewMatrix.M33 = lightsViewMatrix.M33 * -1;
                            lightsViewMatrix.M34 = lightsViewMatrix.M34 * -1;
                            break;
                        case CubeMapFace.PositiveY:
                        case CubeMapFace.NegativeY:
                        case CubeMapFace.PositiveZ:
                        case CubeMapFace.NegativeZ:
                            lightsViewMatrix.M11 = lightsViewMatrix.M11 * -1;
                            lightsViewMatrix.M12 = lightsViewMatrix.M12 * -1;
                            lightsViewMatrix.M13 = lightsViewMatrix.M13 * -1;
                            lightsViewMatrix.M14 = lightsViewMatrix.M14 * -1;
                            break;
                    }

                    // draw the scene to all cubemap faces
                    device.SetRenderTarget(0, null);
                    device.SetRenderTarget(0, shadowRenderTarget, cubeMapFace);
                    // Each face is cleared to white, the largest value, with depth 1, so texels
                    // that no geometry reaches read as farthest.
                    device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.White, 1.0f, 0);
                    viewport.X = 0;
                    viewport.Y = 0;
                    viewport.Width = CaveInGame.shadowMapSize;
                    viewport.Height = CaveInGame.shadowMapSize;
                    device.Viewport = viewport;

                    // The cave and the queued entities are both drawn into the face using the
                    // first light's radius.
                    m_caveShape.RenderShadow(lightsViewMatrix, lightsProjectionMatrix, Light.Lights[0].Radius);
                    m_entityRenderer.RenderShadows(lightsViewMatrix, lightsProjectionMatrix, Light.Lights[0].Radius);
                }

                device.DepthStencilBuffer = oldDepthStencilBuffer;
                device.SetRenderTarget(0, oldRT);
                // The texture is taken only after the original target and depth buffer are
                // restored.
                shadowmap = shadowRenderTarget.GetTexture();
            }

            // back buffer viewport
            viewport.X = 0;
            viewport.Y = 0;
            // The viewport goes back to the fixed drawing size, which is independent of the shadow
            // map size.
            viewport.Width = CaveInGame.FixedDrawingWidth;
            viewport.Height = CaveInGame.FixedDrawingHeight;
            device.Viewport = viewport;
            device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            // Both draws receive shadowmap. If no light has ever existed, it may still be null.
            m_caveShape.Render(shadowmap);
            m_entityRenderer.Render(shadowmap);

            light.OnRemoveFromWorld();

            // With an overlay open, the table and hints are skipped and only the base class draws.
            if (null != overlay)
            {
                base.Render();
                return;
            }

            // Depth writes are turned off so the 2D text leaves the depth buffer untouched.
            device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            Font.Begin();

            Font.Draw(FontStyle.CaveDefault64, CaveInGame.FixedDrawingWidth / 2, SafeArea.Y, s_strMenu[0], FontFlags.Center);

            DrawResults();

            // Hints are laid out right to left, starting 16 px inside the bottom-right corner of
            // the safe area. Each label is measured and drawn its width left of drawx; then drawx
            // steps 48 px left for the icon glyph and 48 px more for the gap. For example, a 100
            // px label with drawx at 1000 lands at 900, its icon at 852, and the next label ends
            // at 804.
            int drawx = SafeArea.X + SafeArea.Width - 16;
            int drawy = SafeArea.Y + SafeArea.Height - 32;
            Rectangle rect = new Rectangle();
            // The A hint appears only when select can restart a battle.
            if (m_bCameFromGame)
            {
                Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[57], ref rect);
                drawx -= rect.Width;
                Font.Draw(FontStyle.Adventure16, drawx, drawy, CaveInGame.StringTable[57], FontFlags.Left);
                drawx -= 48;

                Font.Draw(FontStyle.Icons, drawx, drawy, "A", FontFlags.Left);
                drawx -= 48;
            }
            Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rect);
            drawx -= rect.Width;
            Font.Draw(FontStyle.Adventure16, drawx, drawy, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
            drawx -= 48;

            Font.Draw(FontStyle.Icons, drawx, drawy, "B", FontFlags.Left);
            drawx -= 48;
            Font.CalcTextRect(FontStyle.Adventure16, s_strMenu[2], ref rect);
            drawx -= rect.Width;
            Font.Draw(FontStyle.Adventure16, drawx, drawy, s_strMenu[2], FontFlags.Left);
            drawx -= 48;

            Font.Draw(FontStyle.Icons, drawx, drawy, "X", FontFlags.Left);

            SpriteBatch.End();
            Font.End();

            base.Render();
        }

        private void BuildScoreStrings()
        {
        }

        /// <summary>
        /// Returns the entry's text, or an empty string for any index outside the twelve slots.
        /// </summary>
        private string GetScoreString(int iEntry)
        {
            if (iEntry < 0 || iEntry >= m_strEntries.Length)
                return "";

            return m_strEntries[iEntry];
        }

        private string[] m_strEntries = { "", "", "", "", "", "", "", "", "", "", "", "" };

        /// <summary>
        /// Draws a header row, a rule and two player rows. Columns sit 50, 350 and 650 px right of
        /// the safe area, and rows are 50 px apart. Text goes 4 px above each row offset: the
        /// header at SafeArea.Y + 92, the rule at + 142, row 0 at + 192 and row 1 at + 242.
        /// </summary>
        private void DrawResults()
        {
            string strRule = "--------------------------------";
            string strPlayer = CaveInGame.StringTable[163];
            string strWins = CaveInGame.StringTable[157];
            string strLosses = CaveInGame.StringTable[158];

            Color vWhite = Color.White;
            Font.Draw(FontStyle.CaveDefaultGrey32, SafeArea.X + 50, SafeArea.Y + 96-4, strPlayer, vWhite.ToVector4(), FontFlags.Left);
            Font.Draw(FontStyle.CaveDefaultGrey32, SafeArea.X + 350, SafeArea.Y + 96 - 4, strWins, vWhite.ToVector4(), FontFlags.Left);
            Font.Draw(FontStyle.CaveDefaultGrey32, SafeArea.X + 650, SafeArea.Y + 96 - 4, strLosses, vWhite.ToVector4(), FontFlags.Left);
            Font.Draw(FontStyle.CaveDefaultGrey32, SafeArea.X + 50, SafeArea.Y + 96 + 50 - 4, strRule, vWhite.ToVector4(), FontFlags.Left);
            // Row 1 shows the same two counters with the columns swapped. Each row lists its own
            // wins first and the other player's wins as its losses.
            for (int iRow = 0; iRow < 2; ++iRow)
            {
                string strPlayerT = string.Format("{0:S8} {1:D1}", strPlayer, iRow+1);
                string strCount1 = "";
                string strCount2 = "";
                if (iRow == 0)
                {
                    strCount1 = string.Format("{0:D}", CaveInGame.GameData.Player1Wins);
                    strCount2 = string.Format("{0:D}", CaveInGame.GameData.Player2Wins);
                }
                else
                {
                    strCount2 = string.Format("{0:D}", CaveInGame.GameData.Player1Wins);
                    strCount1 = string.Format("{0:D}", CaveInGame.GameData.Player2Wins);
                }

                FontStyle rowFont = FontStyle.CaveDefaultGrey32;
                // WinningPlayer is compared with the zero-based row. The winning row alternates
                // between the grey and default fonts as m_bFlasher toggles.
                if (CaveInGame.GameData.WinningPlayer == iRow && m_bFlasher)
                    rowFont = FontStyle.CaveDefault;
                int yoffset = SafeArea.Y + 96 + 50 * (iRow + 2);

                // Row 0 gets a dark red strip and row 1 a dark blue one, both at 45% alpha. The
                // strip spans the safe-area width, is 50 px tall and starts 9 px above the row
                // offset.
                Vector4 vBkgColor = new Vector4(0.0f, 0.0f, 0.1f, 0.45f);
                if (iRow == 0)
                    vBkgColor = new Vector4(0.1f, 0.0f, 0.0f, 0.45f);
                Color bkgColor = new Color(vBkgColor);
                SpriteBatch.Draw(m_texBkg, new Rectangle(SafeArea.X, yoffset - 9, SafeArea.Width, 50), null, bkgColor);
                Font.Draw(rowFont, SafeArea.X + 50, SafeArea.Y + 96 + 50 * (iRow + 2) - 4, strPlayerT, vWhite.ToVector4(), FontFlags.Left);
                Font.Draw(rowFont, SafeArea.X + 350, SafeArea.Y + 96 + 50 * (iRow + 2) - 4, strCount1, vWhite.ToVector4(), FontFlags.Left);
                Font.Draw(rowFont, SafeArea.X + 650, SafeArea.Y + 96 + 50 * (iRow + 2) - 4, strCount2, vWhite.ToVector4(), FontFlags.Left);

                // A 32 px icon ending 15 px before the name column, which places it at SafeArea.X
                // + 3.
                Rectangle iconRect = new Rectangle(SafeArea.X + 50 - (1 * 15) - 32, yoffset, 32, 32);
                // Row 0 shows texMiner1 when player 0 is selected and texMiner2 otherwise; row 1
                // shows the opposite texture.
                switch (iRow)
                {
                    case 0:
                        if (CaveInGame.GameData.SaveData.iPlayerSelected == 0)
                            SpriteBatch.Draw(m_texMiner1, iconRect, Color.White);
                        else
                            SpriteBatch.Draw(m_texMiner2, iconRect, Color.White);
                        break;

                    case 1:
                        if (CaveInGame.GameData.SaveData.iPlayerSelected == 0)
                            SpriteBatch.Draw(m_texMiner2, iconRect, Color.White);
                        else
                            SpriteBatch.Draw(m_texMiner1, iconRect, Color.White);
                        break;
                }
            }
        }
    }
}
