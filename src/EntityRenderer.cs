/*
 * Draws every game entity through a per-render-type queue. At construction it loads one mesh,
 * diffuse texture, normal texture and technique name per render type, in the order of the
 * RenderTypes ids. During the frame, entities call AddRenderTask to queue transforms or bone
 * palettes. RenderShadows draws the queues into a depth map. Render then draws them with the
 * entity effect and the first light, and clears every queue. Indicators are updated and drawn
 * through a separate Indicators instance.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using SkinnedModel;

namespace CaveIn
{
    /// <summary>
    /// 
    /// Handles all the rendering of the various entities of the game
    /// 
    /// </summary>
    public class EntityRenderer
	{
        public const string k_szNormalStaticEffect = "Normal";
        public const string k_szNormalStaticRockEffect = "Normal";
        public const string k_szNormalSkinnedEffect = "NormalSkinned";
        public const string k_szNormalStaticNormalMapEffect = "NormalNormalMap";
        public const string k_szNormalStaticRockNormalMapEffect = "NormalNormalMap";
        public const string k_szNormalSkinnedNormalMapEffect = "NormalSkinnedNormalMap";
        public const string k_szEmissiveAdditiveEffect = "EmissiveAdditive";
        public const string k_szEmissiveNoBlendEffect = "EmissiveNoBlend";
        public const string k_szBlendEffect = "Blend";

        /// <summary>
        /// Used only to look up the graphics device service when drawing.
        /// </summary>
        Game GameInstance = null;
        Indicators Indicator = null;
        
        Effect effect;
		Effect shadoweffect;

		EffectParameter paramL2W;
		EffectParameter paramW2L;
		EffectParameter paramW2S;
		EffectParameter paramTexDiffuse;
		EffectParameter paramTexNormal;
		EffectParameter paramColorHue;
		EffectParameter paramBones;
        EffectParameter paramLightAmbient;
        EffectParameter paramPointLightColor;
        EffectParameter paramPointLightPosition;
        EffectParameter paramPointLightRadius;
		Texture2D textureToonLight;
        /// <summary>
        /// One task list per render type; the index into this list is a RenderTypes value and must
        /// line up with the same index in renderDescList.
        /// </summary>
        List<List<RenderTask>> renderTasks = new List<List<RenderTask>>();

		/// <summary>
		/// Filled in SetupMesh call order, so the position of each call in the constructor (and in
		/// InitMeshType) is the render type id it serves.
		/// </summary>
		List<RenderDesc> renderDescList = new List<RenderDesc>();
        /// <summary>
        /// Maps a rock colour id to a tint; GetRenderColor reads only ids 0–7, so the last three
        /// entries are not reached from there.
        /// </summary>
        public static Color[] ColorById = new Color[]{ Color.Blue, Color.Red, Color.Green, Color.Purple
                                            , Color.Yellow, Color.Orange, Color.Teal, Color.Gray
                                            , Color.DarkGray, Color.DarkGray, Color.DarkGray};

        /// <summary>
        /// Initializes data structures for this object
        /// </summary>
        public EntityRenderer(Game gameInstance)
		{
			GameInstance = gameInstance;
            Indicator = new Indicators(gameInstance);

			// Load the shader for halfday programmer example
			shadoweffect = CaveInGame.ContentManager.Load<Effect>(CaveInGame.Settings.MediaPath + "shaders\\shadow" );
			effect = CaveInGame.ContentManager.Load<Effect>(CaveInGame.Settings.MediaPath + "shaders\\entity" );
			// Effect parameters are looked up once and cached; Render sets them for each task
			// instead of indexing by name each time.
			paramL2W = effect.Parameters["matrixL2W"];
			paramW2L = effect.Parameters["matrixW2L"];
			paramW2S = effect.Parameters["matrixW2S"];
			paramTexDiffuse = effect.Parameters["textureDiffuse"];
			paramTexNormal = effect.Parameters["textureNormal"];
			paramColorHue = effect.Parameters["colorHue"];
			paramBones = effect.Parameters["Bones"];
			paramLightAmbient = effect.Parameters["colorAmbient"];
            paramPointLightColor = effect.Parameters["colorPointLight"];
            paramPointLightPosition = effect.Parameters["positionPointLight"];
            paramPointLightRadius = effect.Parameters["radiusPointLight"];

            // Static meshes, id's are tied to CaveIn.RenderTypes
			SetupMesh("Models/Rock", "Textures/rock02-diffuse", "Textures/flat-normal", k_szNormalStaticRockEffect);
			SetupMesh("Models/Miner", "Textures/Miner1", "Textures/flat-normal", k_szNormalSkinnedEffect);
			SetupMesh("Models/Miner", "Textures/Miner2", "Textures/flat-normal", k_szNormalSkinnedEffect);
			SetupMesh("Models/Miner", "Textures/Miner3", "Textures/flat-normal", k_szNormalSkinnedEffect);
            SetupMesh("Models/Rock", "Textures/rock02-diffuse", "Textures/rock02-normal", k_szNormalStaticRockNormalMapEffect);
			SetupMesh("Models/Rock", "Textures/rock02-diffuse", "Textures/flat-normal", k_szNormalStaticRockEffect);
            SetupMesh("Models/RockThrower", "Textures/rockthrower", "Textures/flat-normal", k_szNormalSkinnedEffect);
            SetupMesh("Models/Collapse", "Textures/rock-bump", "Textures/rock02-normal", k_szNormalStaticEffect);
            SetupMesh("Models/Cart", "Textures/rockthrower", "Textures/flat-normal", "EmissiveChannel");
            SetupMesh("Models/Helmet", "Textures/Helmet", "Textures/flat-normal", k_szNormalStaticEffect);
            SetupMesh("Models/Dynamite", "Textures/Dynamite2", "Textures/flat-normal", "Additive");
            SetupMesh("Models/Dynamite", "Textures/Dynamite", "Textures/flat-normal", k_szNormalStaticEffect);
            SetupMesh("Models/LightRay1", "Textures/LightRay", "Textures/flat-normal", k_szEmissiveAdditiveEffect);
            SetupMesh("Models/LightRay2", "Textures/LightRay2", "Textures/flat-normal", k_szEmissiveAdditiveEffect);
            SetupMesh("Models/CaveExit", "Textures/Wall_Grey", "Textures/rock02-normal", k_szNormalStaticNormalMapEffect);
            SetupMesh("Models/PitTile", "Textures/rock_crumble", "Textures/rock02-normal", k_szNormalStaticNormalMapEffect);
            SetupMesh("Models/Diamond", "Textures/diamond", "Textures/spec", "Shiny");

            SetupMesh("Models/Plane", "Textures/Black_Circle", "Textures/flat-normal", "Emissive"); // line
            SetupMesh("Models/Plane", "Textures/LocX", "Textures/flat-normal", "Emissive");
            SetupMesh("Models/Plane", "Textures/Black_Circle_skull", "Textures/flat-normal", "Emissive");

            SetupMesh("Models/Beaker", "Textures/Beaker", "Textures/flat-normal", "Normal");
            SetupMesh("Models/ShoePlus", "Textures/Miner1", "Textures/flat-normal", "Normal");

            SetupMesh("Models/Clock", "Textures/Dynamite", "Textures/flat-normal", "Normal");
            SetupMesh("Models/DynamiteStick", "Textures/Dynamite", "Textures/flat-normal", "Normal");
            SetupMesh("Models/DynamiteStick", "Textures/Dynamite2", "Textures/flat-normal", "Additive");
            SetupMesh("Models/RockPush", "Textures/RockPush", "Textures/flat-normal", "Additive");

            textureToonLight = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "textures/toonlight2" );
			// The toon-light ramp is bound once here and never changed, so every technique in the
			// entity effect shares it.
			effect.Parameters["textureToonLight"].SetValue(textureToonLight);

            // Push some generic render descriptors for queueing up render tasks
            for (int i = 0; i < (int)RenderTypes.Max_Types; ++i)
            {
                // After this loop the number of queues equals RenderTypes.Max_Types, and each one
                // pairs with the RenderDesc at the same index.
                renderTasks.Add(new List<RenderTask>());
            }

        }
        public Indicators Indicators
        {
            get
            {
                return Indicator;
            }
        }
        /// <summary>
        /// Initializes more rendering types for usage by the behavior classes
        /// </summary>
		public RenderTypes InitMeshType( string meshfile, string texturefile, string textureNormalfile, string technique )
		{
			// The new id is the current queue count, which is also the index SetupMesh's
			// RenderDesc will take. For example, if the count is 26, both lists get entry 26 and
			// RenderTypes 26 is returned.
			RenderTypes newType = (RenderTypes)renderTasks.Count;
			SetupMesh(meshfile, texturefile, textureNormalfile, technique);
			renderTasks.Add(new List<RenderTask>());
			return newType;
		}

        /// <summary>
        /// Loads meshes from the file system
        /// </summary>
		private void SetupMesh( string meshfile, string texturefile, string textureNormalfile, string technique )
		{
			RenderDesc renderDesc = new RenderDesc();
            // Every asset path is prefixed with the media path from settings and loaded through
            // the shared content manager.
            renderDesc.model = CaveInGame.ContentManager.Load<Model>(CaveInGame.Settings.MediaPath + meshfile);
            renderDesc.tex = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + texturefile);
			renderDesc.texNormal = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + textureNormalfile);
			renderDesc.renderTech = technique;
			renderDescList.Add(renderDesc);
		}

        /// <summary>
        /// Adds dynamic objects - ex. skinned (animated),  or objects with dynamic transformation matrix
        /// </summary>
		public void AddRenderTask(RenderTypes rt, EntityDesc desc, Matrix trans )
		{
			// bones stays null, so Render and RenderShadows skip setting the bone palette for this
			// task.
			RenderTask renderTask = new RenderTask();

			renderTask.desc = desc;
			renderTask.transform = trans;
			renderTask.bones = null;

			renderTasks[(int)rt].Add(renderTask);
		}

        /// <summary>
        /// Adds skinned models to be rendered - will send array of matrices for bones going into model mesh
        /// </summary>
		public void AddRenderTask(RenderTypes rt, EntityDesc desc, Matrix[] bones)
		{
			RenderTask renderTask = new RenderTask();

			renderTask.desc = desc;
			// The local-to-world matrix is identity, so the placement of a skinned model must come
			// from its bone matrices alone.
			renderTask.transform = Matrix.Identity;
			renderTask.bones = bones;

			renderTasks[(int)rt].Add(renderTask);
		}

        /// <summary>
        /// Updates given dt ( elapsed time in seconds )
        /// </summary>
		public void Update( float elapsedTime )
		{
            // update indicators
            Indicator.Update(elapsedTime);
        }
        
        /// <summary>
        /// Renders all queued up tasks that were added with AddRenderTask
        /// </summary>
		public void Render(TextureCube shadowmap)
		{
            // get first light
            Color col = Color.Black, ambcol = Color.Black;
            // The light position's W is 0 in both branches.
            Vector4 lightPosition = new Vector4(0,0,0,0);
            // If there are no lights, the point light is black at the origin with radius 500, and
            // the ambient is black.
            float rad = 500.0f; // pretty far away.

            
            // Only the first light in the list affects entity shading; any further lights are
            // ignored here.
            if (Light.Lights.Count > 0)
            {
                col = Light.Lights[0].Color;
                lightPosition.X = Light.Lights[0].Transform.Position.X;
                lightPosition.Y = Light.Lights[0].Transform.Position.Y;
                lightPosition.Z = Light.Lights[0].Transform.Position.Z;
                lightPosition.W = 0.0f;
                rad = Light.Lights[0].Radius;
                ambcol = Light.Lights[0].AmbientColor;
            }
            paramLightAmbient.SetValue(ambcol.ToVector4());
            paramPointLightColor.SetValue(col.ToVector4());
            paramPointLightPosition.SetValue(lightPosition);
            paramPointLightRadius.SetValue(rad);
            

			// View times projection is computed once per frame and shared by all tasks.
			paramW2S.SetValue(CaveInGame.Camera.View * CaveInGame.Camera.Projection);
			effect.Parameters["textureShadow"].SetValue(shadowmap);
			effect.Parameters["cameraPos"].SetValue(CaveInGame.Camera.ViewPosition);

            // The device is fetched from the game services on every call rather than cached.
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice graphicsDevice = graphicsDeviceService.GraphicsDevice;
            ModelMeshPart lastpart = null;
			// Render 
			for (int renderType = 0; renderType < renderTasks.Count; ++renderType)
			{
				// renderDescList is indexed by the same renderType as the queue, so every queue
				// needs a matching RenderDesc.
				Model model = renderDescList[renderType].model;
				Texture2D texDiffuse = renderDescList[renderType].tex;
				Texture2D texNormal = renderDescList[renderType].texNormal;

				paramTexDiffuse.SetValue(texDiffuse);
				paramTexNormal.SetValue(texNormal);

                // The technique is picked by the name stored in SetupMesh, so each name given
                // there must exist in the entity effect.
                effect.CurrentTechnique = effect.Techniques[renderDescList[renderType].renderTech];
				effect.Begin();
				for (int i = 0; i < effect.CurrentTechnique.Passes.Count; ++i)
				{
					effect.CurrentTechnique.Passes[i].Begin();
					// Render Models
					foreach (RenderTask renderTask in renderTasks[renderType])
					{
                        // The colour comes from the task's description and the render type, as
                        // worked out by GetRenderColor.
                        Color rendercolor = GetRenderColor(renderType, renderTask);
						if( renderTask.bones != null )
							paramBones.SetValue(renderTask.bones);
                        paramL2W.SetValue(renderTask.transform);
                        // The inverse lets the shader bring world-space data back into model
                        // space; for skinned tasks the transform is identity, so its inverse is
                        // too.
                        paramW2L.SetValue(Matrix.Invert(renderTask.transform));
                        paramColorHue.SetValue(rendercolor.ToVector4()); // toon shader toss

						// Parameter changes made inside an active pass are pushed to the device
						// only when CommitChanges is called, so it must come after all the
						// SetValue calls and before drawing.
						effect.CommitChanges();
						foreach (ModelMesh mesh in model.Meshes)
						{
							foreach (ModelMeshPart part in mesh.MeshParts)
							{
								// Mesh parts with no primitives are skipped, so no draw call is
								// issued for them.
								if (part.PrimitiveCount > 0)
								{
                                    if (lastpart != part)
                                    {
                                        graphicsDevice.VertexDeclaration = part.VertexDeclaration;
                                        graphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                                        graphicsDevice.Indices = mesh.IndexBuffer;
                                    }
									graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
								}
							}
						}
					}
					effect.CurrentTechnique.Passes[i].End();
				}
				effect.End();
                // Queues are emptied only here, so entities must queue themselves again every
                // frame. RenderShadows reads the same queues without clearing them, so it has to
                // run before Render to see this frame's tasks.
                renderTasks[renderType].Clear();
			}
            // reset to normal for next frame
            graphicsDevice.RenderState.AlphaBlendEnable = false;
            // Blending is turned off and depth writes are turned back on after all techniques have
            // run, so later drawing starts from a fixed state.
            graphicsDevice.RenderState.BlendFunction = BlendFunction.Add;
            graphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            graphicsDevice.RenderState.DestinationBlend = Blend.One;
            graphicsDevice.RenderState.DepthBufferWriteEnable = true;
        }
        /// <summary>
        /// Renders any queued up indicators ( arrows, exclamation points, etc. )
        /// </summary>
        public void RenderIndicators()
		{
            // Indicators are drawn separately from the queued tasks, whenever the caller invokes
            // this method.
            Indicator.Render();
		}

        /// <summary>
        /// Renders into the shadowmap depth cubemap used for shadowing
        /// </summary>
        public void RenderShadows(Matrix matrixView, Matrix matrixProj, float fMaxDepth )
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice graphicsDevice = graphicsDeviceService.GraphicsDevice;
            ModelMeshPart lastpart = null;
            // The maximum depth is set once for the whole shadow pass; each task then sets only
            // its matrices.
            shadoweffect.Parameters["xMaxDepth"].SetValue(fMaxDepth);
            // Render 
            for (int renderType = 0; renderType < renderTasks.Count; ++renderType)
            {
                // eliminate some inefficiencies
                if (renderType == (int)RenderTypes.Miner || renderType == (int)RenderTypes.RockThrower)
                    shadoweffect.CurrentTechnique = shadoweffect.Techniques["ShadowMapSkinned"];
                else if (renderType == (int)RenderTypes.LightRay1 || renderType == (int)RenderTypes.Player1 || renderType == (int)RenderTypes.Player2 || renderType == (int)RenderTypes.LocationDrop || renderType == (int)RenderTypes.PitTile)
                    continue;
                else
                    shadoweffect.CurrentTechnique = shadoweffect.Techniques["ShadowMap"];

                Model model = renderDescList[renderType].model;

                shadoweffect.Begin();
                // should only be one pass..doesn't matter if started multiple times
                for (int i = 0; i < shadoweffect.CurrentTechnique.Passes.Count; ++i)
                {
                    shadoweffect.CurrentTechnique.Passes[i].Begin();
                    // Render Models
                    foreach (RenderTask renderTask in renderTasks[renderType])
                    {
                        if (renderTask.bones != null)
                            shadoweffect.Parameters["Bones"].SetValue(renderTask.bones);

                        // Both light-space matrices start from the task's world transform; for
                        // skinned tasks that is identity, so the bones supply the placement.
                        shadoweffect.Parameters["xLightWorldView"].SetValue(renderTask.transform * matrixView);
                        shadoweffect.Parameters["xLightWorldViewProjection"].SetValue(renderTask.transform * matrixView * matrixProj);

                        shadoweffect.CommitChanges();
                        foreach (ModelMesh mesh in model.Meshes)
                        {
                            foreach (ModelMeshPart part in mesh.MeshParts)
                            {
                                if (part.PrimitiveCount > 0)
                                {
                                    if (lastpart != part)
                                    {
                                        graphicsDevice.VertexDeclaration = part.VertexDeclaration;
                                        graphicsDevice.Vertices[0].SetSource(mesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                                        graphicsDevice.Indices = mesh.IndexBuffer;
                                        // Remembering the part lets consecutive draws of the same
                                        // part reuse the bound vertex and index buffers.
                                        lastpart = part;
                                    }
                                    graphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                                }
                            }
                        }
                    }
                    shadoweffect.CurrentTechnique.Passes[i].End();
                }
                shadoweffect.End();
            }
        }
        /// <summary>
        /// Calculates a custom color for the specified entity at runtime. - Ex. The render type is 'Rock', but maybe the color
        /// passed in was '9', so the rock color gets set to 'Gray' for that rock.
        /// </summary>
        internal Color GetRenderColor(int iRenderType, RenderTask task)
        {
            // White is the tint for any entity type not handled below, and for rocks that match
            // neither rock rule.
            Color col = Color.White;

            switch(task.desc.type)
            {
                case EntityType.Rock:
                    // For example, a rock with iParam4 = 2 is tinted ColorById[2], which is green.
                    // A rock with iParam4 = 9 and iParam1 = 9 is gray, and one with iParam4 = 9
                    // and iParam1 = 3 stays white.
                    if (task.desc.iParam4 < 8 && task.desc.iParam4 >= 0)
                        col = ColorById[task.desc.iParam4];
                    else if (task.desc.iParam1 == 9) // explosive rock
                        col = Color.Gray;
                    break;
                case EntityType.Collapse:
                case EntityType.LightRay:
                    // Collapses and light rays take the current cave colour, so they match the
                    // cave they are in.
                    col = new Color(CaveInGame.GameData.CaveData.CaveColor);
                    break;
                case EntityType.PitTile:
                    col = new Color(CaveShape.DefaultCaveColor.ToVector4());
                    break;
                case EntityType.Cart:
                    break;
                case EntityType.Light:
                    break;
            }

            // render color overrides
            switch ((RenderTypes)iRenderType)
            {
                // Tasks queued under the two light-ray render types are forced to white, which
                // overrides the cave colour a LightRay entity picked up above.
                case RenderTypes.LightRay1:
                case RenderTypes.LightRay2:
                    col = Color.White;
                    break;
            }
            return col;
        }

    }
}
