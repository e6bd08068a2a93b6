/*
 * Builds one static triangle mesh for the whole cave grid in the constructor, then draws it either
 * with a lit cave effect or with a depth-only shadow effect. The constructor works in two passes.
 * First it fills a per-tile grid of jittered corner positions, with heights chosen by tile type
 * and flags. Then it walks each tile's quads, colours their corners by height, alt-colour and
 * steam flags and map edges, and emits two triangles per quad with normals and tangent frames from
 * GetNormal and ComputeTangentBasis. Render and RenderShadow bind the same vertex buffer and issue
 * numPrims triangles, and Dispose releases the buffer and declaration.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    class CaveShape : Shape
    {
        #region Members / Variables
        /// <summary>
        /// Upper bound on quads along one side of a tile. Steam tiles use all 8 and other tiles use
        /// half, and both the position grid and the vertex array are sized for this maximum.
        /// </summary>
        public const int maxSegmentsPerTile = 8;

        /// <summary>
        /// Base colour given to vertices at floor height; AltColorRandomMix blends from it toward
        /// DefaultAltCaveColor.
        /// </summary>
        public static Color DefaultCaveColor = new Color(177, 131, 81);
        public static Color DefaultCaveColor2 = new Color(227, 152, 73);
        public static Color DefaultAltCaveColor = new Color(0, 0, 0);

        Effect effect = null;
        Effect shadoweffect = null;
        /// <summary>
        /// Handle to the cave effect's world-to-screen matrix, looked up once in the constructor
        /// and set on every Render call.
        /// </summary>
        EffectParameter paramW2S;

        Texture2D texture = null;
        Texture2D textureToonLight = null;
        VertexDeclaration vertexDeclaration = null;
        VertexBuffer vertexBuffer = null;
        /// <summary>
        /// Triangle count passed to every draw call, set to the full vertex array length divided by
        /// three.
        /// </summary>
        int numPrims = 0;

        CaveData caveData;

        #endregion

        #region Functions
        /// <summary>
        /// Builds the whole mesh up front. Every tile's positions are generated before any quad
        /// reads them, because the second pass indexes the finished grid. Jitter and heights come
        /// from a fresh Random instance, so two caves built from the same CaveData differ slightly.
        /// </summary>
        public CaveShape(Game game, CaveData CaveData)
            : base(game)
        {
            caveData = CaveData;

            int cSizeX = caveData.CaveSizeX;
            int cSizeZ = caveData.CaveSizeZ;

            Random rng = new Random();
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));

            vertexDeclaration = new VertexDeclaration(CaveVertex.VertexElements);
            // Create all the vertexes
            // create indexes for all the tiles 
            Vector3[, , ,] posList = new Vector3[cSizeX, cSizeZ, maxSegmentsPerTile + 1, maxSegmentsPerTile + 1];

            // Build all the 'master vertices' here
            for (int cxi = 0; cxi < cSizeX; cxi++)
            {
                for (int czi = 0; czi < cSizeZ; czi++)
                {
                    // Build all the vertexes for this cave tile
                    float miny = 0;
                    float maxy = 0;
                    float littlenoise = 0;

                    CaveTile currTile = caveData.GetTile(cxi, czi);
                    CaveTiles baseType = currTile.flags & CaveTiles.TypeMask;
                    CaveTiles subType = currTile.flags & CaveTiles.SubTypeMask;

                    // Grid indices run 0..segmentsPer inclusive, so a tile stores (segmentsPer+1)²
                    // points. Index segmentsPer of one tile lands at the same X or Z as index 0 of
                    // the next tile, which lets neighbouring tiles meet.
                    int segmentsPer = maxSegmentsPerTile;

                    if ((currTile.flags & CaveTiles.Flag_Steam) == 0)
                        segmentsPer >>= 1;                          // Cut down segments to save CPU

                    // Each tile is split into segmentsPer x segmentsPer quads, so a non-steam tile
                    // of 4 segments gives quads CaveData.sizeTile / 4 wide.
                    float tilesize = CaveData.sizeTile / segmentsPer;

                    for (int sx = 0; sx < segmentsPer + 1; sx++)
                    {
                        for (int sz = 0; sz < segmentsPer + 1; sz++)
                        {
                            // Border points get extra handling below so they match the tiles next
                            // to them.
                            bool bOutside = false;
                            float flX = sx;
                            float flZ = sz;

                            if (sx == 0 || sx == segmentsPer || sz == 0 || sz == segmentsPer)
                                bOutside = true;

                            switch (baseType)
                            {
                                case CaveTiles.Flat:// Flat
                                    miny = 0.0f;
                                    maxy = 0;
                                    littlenoise = 0;

                                    if ((currTile.flags & CaveTiles.Flag_Steam) != 0)
                                    {
                                        // Steam tiles always have 8 segments, so i is 4 and the
                                        // 3×3 block with sx and sz in 3..5 sinks to a depth
                                        // between -15 and -10. The other interior points rise
                                        // between 0.1 and 4, and border points stay at 0 to join
                                        // flat neighbours.
                                        int i = segmentsPer / 2;

                                        if (sx >= i - 1 && sx <= i + 1
                                            && sz >= i - 1 && sz <= i + 1)
                                        {
                                            miny = -15;
                                            maxy = -10;
                                            littlenoise = 0.5f;
                                        }
                                        else if(bOutside == false)
                                        {
                                            miny = 0.1f;
                                            maxy = 4;
                                            littlenoise = 0.5f;
                                        }
                                    }

                                    break;

                                case CaveTiles.Stalactite: // Stalactite
                                    Vector2 dir2 = new Vector2(sx, sz);
                                    Vector2 mid2 = new Vector2(segmentsPer * 0.5f, segmentsPer * 0.5f);

                                    dir2 = dir2 - mid2;

                                    // Height falls off with squared distance from the tile centre.
                                    // With 4 segments mid2 is (2,2) with squared length 8, so the
                                    // centre gets val2 1, the middle of an edge ((0,2), offset
                                    // (-2,0)) gets 0.5 and a corner gets 0.
                                    float val2 = 1.0f - (dir2.LengthSquared() / mid2.LengthSquared());

                                    maxy = CaveData.maxTileHeight * val2;
                                    miny = maxy * 0.25f;
                                    littlenoise = 0.25f;
                                    break;

                                case CaveTiles.Wall: // Wall
                                    // Border points sit exactly at maxTileHeight. Interior points
                                    // take a random height between 97 and maxTileHeight.
                                    miny = maxy = CaveData.maxTileHeight;
                                    if (!bOutside)
                                        miny = 97;
                                    littlenoise = 0;
                                    break;

                                case CaveTiles.Pit:
                                    // Every point, border included, sits at maxTileDepth with no
                                    // jitter.
                                    miny = maxy = CaveData.maxTileDepth;
                                    littlenoise = 0;
                                    break;

                            }   // End of 'basetype' switch

                            if (bOutside)
                            {
                                // Stalactite border points are forced to floor height so the cone
                                // meets the flat floor around it.
                                if ((baseType & CaveTiles.Stalactite) != 0)
                                    miny = maxy = 0;

                                // A flagged corner edge drops to floor height. On the side
                                // borders, the point one step in from that edge is moved a full
                                // segment onto the edge's line. With 4 segments and Corner_N, all
                                // points with sz 4 get height 0, and at sx 0 or 4 the point sz 3
                                // is placed at the Z of sz 4.
                                if ((subType & CaveTiles.Corner_N) != 0)
                                {
                                    if (sz == segmentsPer)
                                        miny = maxy = 0;

                                    if (sz == segmentsPer - 1)
                                        flZ++;
                                }

                                if ((subType & CaveTiles.Corner_S) != 0)
                                {
                                    if (sz == 0)
                                        miny = maxy = 0;

                                    if (sz == 1)
                                        flZ--;
                                }

                                if ((subType & CaveTiles.Corner_E) != 0)
                                {
                                    if (sx == segmentsPer)
                                        miny = maxy = 0;

                                    if (sx == segmentsPer - 1)
                                        flX++;
                                }

                                if ((subType & CaveTiles.Corner_W) != 0)
                                {
                                    if (sx == 0)
                                        miny = maxy = 0;

                                    if (sx == 1)
                                        flX--;
                                }

                                // The four tile corners lose their jitter, so the tiles sharing a
                                // corner place it at the same X and Z.
                                if (sx == 0 || sx == segmentsPer)
                                {
                                    if (sz == 0 || sz == segmentsPer)
                                        littlenoise = 0;
                                }
                            }

                            // X runs from sizeTile*(cxi-0.5) to sizeTile*(cxi+0.5), so each tile
                            // is centred on cxi*sizeTile. Jitter adds up to ±littlenoise/2 to X
                            // and Z, and Y is uniform between miny and maxy. With 4 segments, tile
                            // 2 at sx 3 sits at sizeTile*2.25 before jitter.
                            posList[cxi, czi, sx, sz] = new Vector3((CaveData.sizeTile * (cxi - 0.5f)) + ((tilesize) * flX) + (((float)rng.NextDouble() - 0.5f) * littlenoise), ((float)rng.NextDouble() * (maxy - miny)) + miny, (CaveData.sizeTile * (czi - 0.5f)) + ((tilesize) * flZ) + (((float)rng.NextDouble() - 0.5f) * littlenoise));

                        }   // End of 'sz' loop
                    }   // End of 'sx' loop
                }
            }

            // Sized for every tile at the maximum segment count with 6 vertices per quad. Tiles
            // that use fewer segments fill only part of their share.
            CaveVertex[] allVertexes = new CaveVertex[cSizeX * cSizeZ * maxSegmentsPerTile * maxSegmentsPerTile * 6];
            int currentVertex = 0;

            // Process the list
            for (int tilex = 0; tilex < cSizeX; tilex++)
            {
                for (int tilez = 0; tilez < cSizeZ; tilez++)
                {
                    CaveTile currTile = caveData.GetTile(tilex, tilez);
                    bool altEdgeN = false;
                    bool altEdgeE = false;
                    bool altEdgeW = false;
                    bool altEdgeS = false;

                    // For an alt-colour tile, each side counts as alt when the neighbour on that
                    // side is also alt or the tile lies on the map boundary there. W and E are the
                    // z-1 and z+1 neighbours; S and N are the x-1 and x+1 neighbours.
                    if ((currTile.flags & CaveTiles.Flag_AltColor) != 0)
                    {
                        if (tilez <= 0 || (caveData.GetTile(tilex, tilez - 1).flags & CaveTiles.Flag_AltColor) != 0)
                            altEdgeW = true;

                        if (tilex <= 0 || (caveData.GetTile(tilex - 1, tilez).flags & CaveTiles.Flag_AltColor) != 0)
                            altEdgeS = true;

                        if (tilez >= cSizeZ - 1 || (caveData.GetTile(tilex, tilez + 1).flags & CaveTiles.Flag_AltColor) != 0)
                            altEdgeE = true;

                        if (tilex >= cSizeX - 1 || (caveData.GetTile(tilex + 1, tilez).flags & CaveTiles.Flag_AltColor) != 0)
                            altEdgeN = true;
                    }

                    int segmentsPer = maxSegmentsPerTile;
                    // Must match the segment count chosen in the first pass, or the quad indices
                    // would read the wrong points of posList.
                    if ((currTile.flags & CaveTiles.Flag_Steam) == 0)
                        segmentsPer >>= 1;

                    for (int sx = 0; sx < segmentsPer; sx++)
                    {
                        for (int sz = 0; sz < segmentsPer; sz++)
                        {
                            int i = sx;
                            int nexti = sx + 1;

                            int j = sz;
                            int nextj = sz + 1;

                            Vector3 v1 = posList[tilex, tilez, i, j];
                            Vector3 v2 = posList[tilex, tilez, i, nextj];
                            Vector3 v3 = posList[tilex, tilez, nexti, j];
                            Vector3 v4 = posList[tilex, tilez, nexti, nextj];

                            // UVs span 0..1 across each tile whatever its segment count. Quad sx 1
                            // of a 4-segment tile gets u from 0.25 to 0.5.
                            float u = (float)i / (float)segmentsPer;
                            float nextu = (float)nexti / (float)segmentsPer;
                            float v = (float)j / (float)segmentsPer;
                            float nextv = (float)nextj / (float)segmentsPer;

                            // Points at or near floor height get the base cave colour and higher
                            // ones the per-cave colour.
                            Color c1 = v1.Y <= 0.01f ? DefaultColorRandomMix() : caveData.CaveColorInt;
                            Color c2 = v2.Y <= 0.01f ? DefaultColorRandomMix() : caveData.CaveColorInt;
                            Color c3 = v3.Y <= 0.01f ? DefaultColorRandomMix() : caveData.CaveColorInt;
                            Color c4 = v4.Y <= 0.01f ? DefaultColorRandomMix() : caveData.CaveColorInt;

                            // Interior corners always take the alt blend. A corner on the tile
                            // border takes it only when that side's edge flag is set, so alt tiles
                            // keep the base colour where they meet non-alt neighbours. Each call
                            // draws a new random blend, so the same point can differ in shade
                            // between adjacent quads.
                            if ((currTile.flags & CaveTiles.Flag_AltColor) != 0)
                            {
                                if ((i != 0) || altEdgeS)
                                {
                                    if ((j != 0) || altEdgeW)
                                        c1 = AltColorRandomMix();
                                }

                                if ((i != 0) || altEdgeS)
                                {
                                    if ((nextj != segmentsPer) || altEdgeE)
                                        c2 = AltColorRandomMix();
                                }

                                if ((nexti != segmentsPer) || altEdgeN)
                                {
                                    if ((j != 0) || altEdgeW)
                                        c3 = AltColorRandomMix();
                                }

                                if ((nexti != segmentsPer) || altEdgeN)
                                {
                                    if ((nextj != segmentsPer) || altEdgeE)
                                        c4 = AltColorRandomMix();
                                }
                            }

                            // Steam colouring replaces the earlier choices. Vent points below -0.1
                            // turn black, other points take the cave colour, and corners on the
                            // tile border take the base colour so the tile matches its
                            // surroundings.
                            if ((currTile.flags & CaveTiles.Flag_Steam) != 0)
                            {
                                c1 = v1.Y < -0.1f ? Color.Black : caveData.CaveColorInt;
                                c2 = v2.Y < -0.1f ? Color.Black : caveData.CaveColorInt;
                                c3 = v3.Y < -0.1f ? Color.Black : caveData.CaveColorInt;
                                c4 = v4.Y < -0.1f ? Color.Black : caveData.CaveColorInt;

                                // force outside edge to be base colour
                                if ((i == 0) || (j == 0))
                                    c1 = DefaultColorRandomMix();

                                if ((nexti == segmentsPer) || (j == 0))
                                    c3 = DefaultColorRandomMix();

                                if ((i == 0) || (nextj == segmentsPer))
                                    c2 = DefaultColorRandomMix();

                                if ((nexti == segmentsPer) || (nextj == segmentsPer))
                                    c4 = DefaultColorRandomMix();
                            }

                            // Corners on the outer boundary of the map turn black. This is applied
                            // after the type-based colours so it overrides them.
                            if ((tilex == 0 && i == 0) || (tilez == 0 && j == 0))
                                c1 = Color.Black;

                            if ((tilex == cSizeX - 1 && nexti == segmentsPer) || (tilez == 0 && j == 0))
                                c3 = Color.Black;

                            if ((tilex == 0 && i == 0) || (tilez == cSizeZ - 1 && nextj == segmentsPer))
                                c2 = Color.Black;

                            if ((tilex == cSizeX - 1 && nexti == segmentsPer) || (tilez == cSizeZ - 1 && nextj == segmentsPer))
                                c4 = Color.Black;

                            // Any point deeper than -1, such as the steam vent points at -15..-10,
                            // turns black last of all.
                            if (v1.Y < -1)
                                c1 = Color.Black;

                            if (v2.Y < -1)
                                c2 = Color.Black;

                            if (v3.Y < -1)
                                c3 = Color.Black;

                            if (v4.Y < -1)
                                c4 = Color.Black;

                            // The quad is split along the v1–v4 diagonal into (v1,v4,v2) and
                            // (v1,v3,v4). Each triangle's three vertices share one normal and
                            // tangent frame, so shading is faceted per triangle.
                            Vector3 normal = GetNormal(v1, v4, v2);
                            Vector3 normal2 = GetNormal(v1, v3, v4);

                            Vector3 tangent0 = Vector3.Zero;
                            Vector3 binormal0 = Vector3.Zero;
                            Vector3 tangent1 = Vector3.Zero;
                            Vector3 binormal1 = Vector3.Zero;

                            ComputeTangentBasis(v1, v4, v2,
                                                new Vector2(u, v),
                                                new Vector2(nextu, nextv),
                                                new Vector2(u, nextv),
                                                out tangent0,
                                                out binormal0);

                            ComputeTangentBasis(v1, v3, v4,
                                                new Vector2(u, v),
                                                new Vector2(nextu, v),
                                                new Vector2(nextu, nextv),
                                                out tangent1,
                                                out binormal1);

                            // Vertex order follows the order passed to GetNormal and
                            // ComputeTangentBasis, so the winding agrees with the stored normal.
                            allVertexes[currentVertex++] = new CaveVertex(v1, normal, tangent0, binormal0, new Vector2(u, v), c1);
                            allVertexes[currentVertex++] = new CaveVertex(v4, normal, tangent0, binormal0, new Vector2(nextu, nextv), c4);
                            allVertexes[currentVertex++] = new CaveVertex(v2, normal, tangent0, binormal0, new Vector2(u, nextv), c2);

                            allVertexes[currentVertex++] = new CaveVertex(v1, normal2, tangent1, binormal1, new Vector2(u, v), c1);
                            allVertexes[currentVertex++] = new CaveVertex(v3, normal2, tangent1, binormal1, new Vector2(nextu, v), c3);
                            allVertexes[currentVertex++] = new CaveVertex(v4, normal2, tangent1, binormal1, new Vector2(nextu, nextv), c4);
                        }
                    }
                }
            }

            // The vertex data is uploaded once here; after the constructor only the GPU buffer and
            // numPrims are used for drawing.
            vertexBuffer = new VertexBuffer(graphicsDeviceService.GraphicsDevice, vertexDeclaration, allVertexes.Length, BufferUsage.None);
            numPrims = allVertexes.Length / 3;
            vertexBuffer.SetData<CaveVertex>(allVertexes);

            texture = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "textures/wall_grey");
            textureToonLight = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "textures/toonlight");
            shadoweffect = CaveInGame.ContentManager.Load<Effect>(CaveInGame.Settings.MediaPath + "shaders\\shadow");
            effect = CaveInGame.ContentManager.Load<Effect>(CaveInGame.Settings.MediaPath + "shaders\\cave");

            // Constant inputs are set once here; lighting, camera and shadow inputs are set per
            // frame in Render.
            paramW2S = effect.Parameters["m_matrixW2S"];

            effect.Parameters["m_textureDiffuse"].SetValue(texture);
            effect.Parameters["m_textureToonLight"].SetValue(textureToonLight);
            effect.Parameters["m_caveColor"].SetValue(Color.White.ToVector4());
        }

        /// <summary>
        /// Returns the unit normal of a triangle as the negated cross product of (v2-v1) and
        /// (v3-v1). For a flat quad called as (v1,v4,v2) with v4-v1 = (1,0,1) and v2-v1 = (0,0,1),
        /// the cross is (0,-1,0) and the result is (0,1,0), pointing up.
        /// </summary>
        internal static Vector3 GetNormal(Vector3 v1, Vector3 v2, Vector3 v3)
        {
            Vector3 vNormal = new Vector3();
            Vector3 v01 = new Vector3();
            Vector3 v02 = new Vector3();

            v01 = v2 - v1;
            v02 = v3 - v1;

            //calculate cross product
            vNormal = Vector3.Cross(v01, v02);

            //normalize (unit vector)
            vNormal.Normalize();

            //negate normal if required
            vNormal = -vNormal;

            //return normal
            return vNormal;
        }

        /// <summary>
        /// Solves tangent T and bitangent B from two edges and their UV deltas, but normalizes
        /// edges and UV deltas first. When the UV determinant is under 1e-6 it falls back to unit X
        /// and Y. The returned bitangent is rebuilt as normal × T and flipped when it opposes the
        /// solved B; the tangent is returned as solved, not made orthogonal to the normal.
        /// </summary>
        internal static void ComputeTangentBasis(
        Vector3 P1, Vector3 P2, Vector3 P3,
        Vector2 UV1, Vector2 UV2, Vector2 UV3,
        out Vector3 tangent, out Vector3 bitangent)
        {
            Vector3 edge1 = P3 - P1;
            Vector3 edge2 = P2 - P1;
            edge1.Normalize();
            edge2.Normalize();

            Vector2 uv1 = UV3 - UV1;
            Vector2 uv2 = UV2 - UV1;
            uv1.Normalize();
            uv2.Normalize();

            Vector3 T, B;
            float det = uv1.X * uv2.Y - uv1.Y * uv2.X;

            if (Math.Abs(det) < 1e-6f)
            {
                T = Vector3.UnitX;
                B = Vector3.UnitY;
            }
            else
            {
                det = 1.0f / det;

                T = Vector3.Zero;
                T.X = (uv2.Y * edge1.X - uv1.Y * edge2.X) * det;
                T.Y = (uv2.Y * edge1.Y - uv1.Y * edge2.Y) * det;
                T.Z = (uv2.Y * edge1.Z - uv1.Y * edge2.Z) * det;

                B = Vector3.Zero;
                B.X = (-uv2.X * edge1.X + uv1.X * edge2.X) * det;
                B.Y = (-uv2.X * edge1.Y + uv1.X * edge2.Y) * det;
                B.Z = (-uv2.X * edge1.Z + uv1.X * edge2.Z) * det;

                T.Normalize();
                B.Normalize();
            }

            bitangent = Vector3.Cross(GetNormal(P1, P2, P3), T);
            float handedness = Vector3.Dot(bitangent, B) < 0.0f ? -1.0f : 1.0f;

            bitangent = bitangent * handedness;
            tangent = new Vector3(T.X, T.Y, T.Z);
        }

        ~CaveShape()
        {
        }

        /// <summary>
        /// Blends the base colour toward DefaultAltCaveColor by a random 0.2–0.7 taken from the
        /// shared game Random. At 0.5 the result is about half of (177, 131, 81) on each channel.
        /// </summary>
        internal Color AltColorRandomMix()
        {
            Color altColor = new Color(Vector3.Lerp(DefaultColorRandomMix().ToVector3(), DefaultAltCaveColor.ToVector3(), 0.2f + (float)CaveInGame.GameData.Random.NextDouble() * 0.5f));
            return altColor;
        }

        /// <summary>
        /// Returns DefaultCaveColor unchanged, so every floor-height vertex gets the same colour.
        /// </summary>
        internal Color DefaultColorRandomMix()
        {
            return DefaultCaveColor;
        }

        /// <summary>
        /// Draws the mesh lit by the first light in Light.Lights. With no lights, ambient and
        /// diffuse stay black, the light sits at the origin and the radius stays 500.
        /// </summary>
        public void Render(TextureCube shadowmap)
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));

            graphicsDeviceService.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            // Binds the buffer built in the constructor with the CaveVertex stride; RenderShadow
            // binds it the same way.
            graphicsDeviceService.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, CaveVertex.SizeInBytes);

            Color ambientColor = Color.Black;
            Color diffuseColor = Color.Black;
            Vector4 lightPosition = new Vector4(0, 0, 0, 0);
            float radius = 500.0f;

            if (Light.Lights.Count > 0)
            {
                diffuseColor = Light.Lights[0].Color;
                lightPosition.X = Light.Lights[0].Transform.Position.X;
                lightPosition.Y = Light.Lights[0].Transform.Position.Y;
                lightPosition.Z = Light.Lights[0].Transform.Position.Z;
                lightPosition.W = 0;
                radius = Light.Lights[0].Radius;
                ambientColor = Light.Lights[0].AmbientColor;
            }

            effect.CurrentTechnique = effect.Techniques["CaveRender"];

            effect.Parameters["m_colorAmbient"].SetValue(ambientColor.ToVector4());
            effect.Parameters["m_colorPointLight"].SetValue(diffuseColor.ToVector4());
            effect.Parameters["m_positionPointLight"].SetValue(lightPosition);
            effect.Parameters["m_radiusPointLight"].SetValue(radius);
            effect.Parameters["m_positionCamera"].SetValue(CaveInGame.Camera.ViewPosition);

            // With a null shadowmap the parameter is left untouched and keeps whatever texture was
            // set on an earlier call.
            if (shadowmap != null)
                effect.Parameters["m_textureShadow"].SetValue(shadowmap);

            // No world matrix is applied because the constructor already placed every vertex in
            // world coordinates.
            paramW2S.SetValue(CaveInGame.Camera.View * CaveInGame.Camera.Projection);

            effect.Begin();

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphicsDeviceService.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, numPrims);
                pass.End();
            }

            effect.End();


            base.Render();
        }

        /// <summary>
        /// Draws the same triangles into a shadow map using the caller's light view and projection,
        /// and does nothing when there are no lights. Because vertices are in world space,
        /// matrixView serves directly as the light world-view.
        /// </summary>
        public void RenderShadow(Microsoft.Xna.Framework.Matrix matrixView, Microsoft.Xna.Framework.Matrix matrixProj, float fMaxDepth)
        {
            if (Light.Lights.Count < 1)
                return;

            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));

            graphicsDeviceService.GraphicsDevice.VertexDeclaration = vertexDeclaration;
            graphicsDeviceService.GraphicsDevice.Vertices[0].SetSource(vertexBuffer, 0, CaveVertex.SizeInBytes);

            shadoweffect.Parameters["xMaxDepth"].SetValue(fMaxDepth);
            shadoweffect.Parameters["xLightWorldView"].SetValue(matrixView);
            shadoweffect.Parameters["xLightWorldViewProjection"].SetValue(matrixView * matrixProj);

            shadoweffect.CurrentTechnique = shadoweffect.Techniques["ShadowMap"];

            shadoweffect.Begin();

            foreach (EffectPass pass in shadoweffect.CurrentTechnique.Passes)
            {
                pass.Begin();
                graphicsDeviceService.GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, numPrims);
                pass.End();
            }

            shadoweffect.End();


            base.Render();
        }

        /// <summary>
        /// Creating the shape only forwards to OnCreateDevice; the mesh itself is built in the
        /// constructor.
        /// </summary>
        public override void Create()
        {
            OnCreateDevice();
        }

        public override void OnCreateDevice()
        {
        }

        public static void Preload()
        {
        }

        /// <summary>
        /// Releases only the buffer and declaration created here, nulling them so a repeated call
        /// skips them. Textures and effects come from the shared content manager and are not
        /// released here.
        /// </summary>
        protected override void Dispose(bool all)
        {
            if (vertexBuffer != null)
            {
                vertexBuffer.Dispose();
                vertexBuffer = null;
            }

            if (vertexDeclaration != null)
            {
                vertexDeclaration.Dispose();
                vertexDeclaration = null;
            }

            base.Dispose(all);
        }
        #endregion
    }
}
