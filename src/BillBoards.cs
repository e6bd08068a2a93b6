/*
 * Draws camera-facing, animated sprite quads for three fixed prompt kinds at world positions that
 * callers add and remove. Each kind holds a texture, a scale, a frame animation and a list of
 * positions. Render writes two triangles per position into one shared vertex array, grouped by
 * kind. It recomputes corners only when positions change or the camera view moves, then uploads
 * the array and draws each kind's range with the billboard effect. Update steps the frame
 * animations. Graphics resources are created only when a Game is passed to the constructor.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using SkinnedModel;

namespace CaveIn
{
    public class Billboards
    {
        /// <summary>
        /// Each value is used as an index into m_Billboards, so the order must match the Add calls
        /// in the constructor.
        /// </summary>
        public enum BillboardType
        {
            PushMe,
            KickMe,
            UseMe
        }

        /// <summary>
        /// Holds one billboard kind: its texture and scale, its animation state, and the range of
        /// the shared vertex array it took up at the last rebuild.
        /// </summary>
        private class Billboard
        {
            public Texture2D m_texture;
            /// <summary>
            /// The first vertex and the quad count are written by Render during a rebuild, and
            /// DrawPrimitives reads them back.
            /// </summary>
            public int m_iFirstVertex;
            public int m_iNum;
            public float m_fScale;
            public int m_nFrames;
            public float m_fFrameTime;
            public int m_iFrame;
            /// <summary>
            /// Each frame's share of the texture, 1/nFrames, sent to the shader as floatFrameV;
            /// with 2 frames it is 0.5.
            /// </summary>
            public float m_fFrameV;

            /// <summary>
            /// The constant only sets the starting capacity; the list grows past 32 if more
            /// positions are added.
            /// </summary>
            public List<Vector3> m_vInstances = new List<Vector3>(k_iMaxBillboards);

            public Billboard(string szName, float fScale, int nFrames)
            {
                m_fScale = fScale;
                m_nFrames = nFrames;

                m_texture = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + szName);

                // Starting at frame -1 with the timer at 0 makes the first Update move straight to
                // frame 0.
                m_iFrame = -1;
                m_fFrameTime = 0.0f;
                m_fFrameV = 1.0f / (float)nFrames; 
            }

            /// <summary>
            /// Counts down and moves on one frame every 0.5 seconds, wrapping after the last. With
            /// 2 frames the sequence is -1, 0, 1, 0, 1…
            /// </summary>
            public void Update(float fElapsed)
            {
                m_fFrameTime -= fElapsed;
                if (m_fFrameTime <= 0.0f)
                {
                    m_fFrameTime = 0.5f;
                    if (++m_iFrame >= m_nFrames)
                    {
                        m_iFrame = 0;                       
                    }
                }
            }
        }

        List<Billboard> m_Billboards = new List<Billboard>();


        /// <summary>
        /// k_iMaxSprites is the total number of quads across all kinds; at 6 vertices each, the
        /// shared array holds 1920 vertices.
        /// </summary>
        const int k_iMaxBillboards = 32;
        const int k_iMaxSprites = 320;
        Game m_GameInstance;

        int m_nBillboards = 0;  // Total number of currently added billboards to the scene
        Boolean m_bRebuildBillboards = false;  // Flag for if the billboards need to be rebuilt before render
        Matrix m_BuiltView;  // View the billboards were last built facing
        VertexPositionColorTexture[] m_VertexArray;  // Array containing all the verticies for every billboard type
        VertexBuffer m_VB;  // Vertex buffer used by the renderer
        VertexDeclaration m_VertexDeclaration;  // Decleration used to build and reference the VertexBuffer

        Effect effect;
        EffectParameter paramL2S, paramTexDiffuse, paramAmbient, paramFrame, paramFrameV;

        public Billboards(Game game)
        {
            m_GameInstance = game;
            if (game != null)
            {
                IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));

                // Each sprite gets 6 vertices (two triangles). UVs and white colors are fixed here
                // once, and Render only ever writes positions.
                m_VertexArray = new VertexPositionColorTexture[k_iMaxSprites * 6];
                for (int iBillboard = 0; iBillboard < k_iMaxSprites; iBillboard++)
                {
                    int idxVertex = iBillboard * 6;
                    // The UV order (0,0), (0,1), (1,0) / (1,0), (0,1), (1,1) matches Render's
                    // corner order: top-left, bottom-left, top-right / top-right, bottom-left,
                    // bottom-right.
                    m_VertexArray[idxVertex + 0].TextureCoordinate = new Vector2(0, 0);
                    m_VertexArray[idxVertex + 1].TextureCoordinate = new Vector2(0, 1);
                    m_VertexArray[idxVertex + 2].TextureCoordinate = new Vector2(1, 0);
                    m_VertexArray[idxVertex + 3].TextureCoordinate = new Vector2(1, 0);
                    m_VertexArray[idxVertex + 4].TextureCoordinate = new Vector2(0, 1);
                    m_VertexArray[idxVertex + 5].TextureCoordinate = new Vector2(1, 1);
                    m_VertexArray[idxVertex + 0].Color = Color.White;
                    m_VertexArray[idxVertex + 1].Color = Color.White;
                    m_VertexArray[idxVertex + 2].Color = Color.White;
                    m_VertexArray[idxVertex + 3].Color = Color.White;
                    m_VertexArray[idxVertex + 4].Color = Color.White;
                    m_VertexArray[idxVertex + 5].Color = Color.White;
                }

                m_VB = new VertexBuffer(graphicsDeviceService.GraphicsDevice, VertexPositionColorTexture.VertexDeclaration, 6 * k_iMaxSprites, BufferUsage.None);
                m_VertexDeclaration = new VertexDeclaration(VertexPositionColorTexture.VertexElements);

                // The order must follow BillboardType. Each kind is 50 units across with 2
                // animation frames.
                m_Billboards.Add(new Billboard("Textures\\Sprites\\PushMe", 50.0f, 2));
                m_Billboards.Add(new Billboard("Textures\\Sprites\\KickMe", 50.0f, 2));
                m_Billboards.Add(new Billboard("Textures\\Sprites\\UseMe", 50.0f, 2));

                effect = CaveInGame.ContentManager.Load<Effect>(CaveInGame.Settings.MediaPath + "shaders\\billboard");
                // Parameters are looked up once here; Render sets their values for each kind
                // before drawing it.
                paramL2S = effect.Parameters["matrixL2S"];
                effect.CurrentTechnique = effect.Techniques["Default"];
                paramTexDiffuse = effect.Parameters["textureDiffuse"];
                paramAmbient = effect.Parameters["colorAmbient"];
                paramFrame = effect.Parameters["intFrame"];
                paramFrameV = effect.Parameters["floatFrameV"];
            }
        }

        public void AddBillboard(BillboardType billboardType, Vector3 v)
        {
            // Duplicates are allowed, and each call adds one more quad at that position.
            m_Billboards[(int)billboardType].m_vInstances.Add(v);
            ++m_nBillboards;

            // Reflag the billboards as needing a rebuild for rendering
            m_bRebuildBillboards = true;
        }

        public void RemoveBillboard(BillboardType billboardType, Vector3 v)
        {
            // List.Remove drops only the first position that is exactly equal. A position not in
            // the list is ignored, but a rebuild is still flagged.
            m_Billboards[(int)billboardType].m_vInstances.Remove(v);

            // Reflag the billboards as needing a rebuild for rendering
            m_bRebuildBillboards = true;
        }

        public void Update(float elapsedTime)
        {
            foreach (Billboard billboard in m_Billboards)
                billboard.Update(elapsedTime);
        }

        public void Render()
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)m_GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphicsDeviceService.GraphicsDevice;

            int iCurrentSprite = 0;

            // The rows of the inverse view give the camera's axes in world space, so corners built
            // from them face the camera.
            Matrix View = CaveInGame.Camera.View;
            Matrix InvView;
            Matrix.Invert(ref View, out InvView);

            // Corners are oriented to the camera when instances change or the view has moved
            // since the last build.
            if (m_bRebuildBillboards == true || View != m_BuiltView)
            {
                m_bRebuildBillboards = false;
                m_BuiltView = View;

                // Kinds are laid out one after another. With 2 PushMe, 1 KickMe and 0 UseMe,
                // PushMe takes vertices 0–11, KickMe starts at 12 with 1 quad, and UseMe starts at
                // 18 with 0.
                foreach (Billboard billboard in m_Billboards)
                {
                    // Write out first vertex
                    billboard.m_iFirstVertex = iCurrentSprite * 6;
                    billboard.m_iNum = 0;
                    foreach (Vector3 instance in billboard.m_vInstances)
                    {
                        int idxVertex = iCurrentSprite * 6;

                        // Each corner sits half the scale along the camera's side and up axes. At
                        // scale 50 that is 25 units each way, which gives a 50×50 quad centred on
                        // the position.
                        m_VertexArray[idxVertex + 0].Position = instance + ((InvView.Left + InvView.Up) * 0.5f * billboard.m_fScale);
                        m_VertexArray[idxVertex + 1].Position = instance + ((InvView.Left + InvView.Down) * 0.5f * billboard.m_fScale);
                        m_VertexArray[idxVertex + 2].Position = instance + ((InvView.Right + InvView.Up) * 0.5f * billboard.m_fScale);
                        m_VertexArray[idxVertex + 3].Position = instance + ((InvView.Right + InvView.Up) * 0.5f * billboard.m_fScale);
                        m_VertexArray[idxVertex + 4].Position = instance + ((InvView.Left + InvView.Down) * 0.5f * billboard.m_fScale);
                        m_VertexArray[idxVertex + 5].Position = instance + ((InvView.Right + InvView.Down) * 0.5f * billboard.m_fScale);

                        ++iCurrentSprite;
                        ++billboard.m_iNum;
                    }
                }
            }

            // The whole array is uploaded on every call, even when no rebuild happened.
            m_VB.SetData<VertexPositionColorTexture>(m_VertexArray);
            device.VertexDeclaration = m_VertexDeclaration;
            device.Vertices[0].SetSource(m_VB, 0, VertexPositionColorTexture.SizeInBytes);

            // Vertices are already in world space, so only view times projection is needed.
            paramL2S.SetValue(CaveInGame.Camera.View * CaveInGame.Camera.Projection);
            // Ambient comes from the first light when there is one; otherwise the parameter keeps
            // whatever value it had before.
            if (Light.Lights.Count > 0)
                paramAmbient.SetValue(Light.Lights[0].AmbientColor.ToVector4());

            if (m_Billboards.Count > 0)
            {
                // Do rendering of all billboards
                effect.Begin();
                for (int iPass = 0; iPass < effect.Techniques[0].Passes.Count; iPass++)
                {
                    effect.Techniques[0].Passes[iPass].Begin();

                    foreach (Billboard billboard in m_Billboards)
                    {
                        paramTexDiffuse.SetValue(billboard.m_texture);
                        // The frame is set per kind so that each kind animates on its own clock.
                        paramFrame.SetValue(billboard.m_iFrame);
                        paramFrameV.SetValue(billboard.m_fFrameV);

                        effect.CommitChanges();
                        // Kinds without positions are skipped. Each quad draws as two triangles
                        // from its recorded first vertex.
                        if (billboard.m_vInstances.Count > 0)
                        {
                            device.RenderState.AlphaBlendEnable = true;
                            device.RenderState.BlendFunction = BlendFunction.Add;
                            device.RenderState.SourceBlend = Blend.SourceAlpha;
                            device.DrawPrimitives(PrimitiveType.TriangleList, billboard.m_iFirstVertex, billboard.m_iNum * 2);
                        }
                    }

                    effect.Techniques[0].Passes[iPass].End();
                }
                effect.End();

                // Leaves the device with source-alpha / inverse-source-alpha blending; alpha
                // blending stays enabled.
                device.RenderState.SourceBlend = Blend.SourceAlpha;
                device.RenderState.DestinationBlend = Blend.InverseSourceAlpha;
            }
        }
    }
}
