/*
 * Tests rendering helpers: the camera's matrices, billboards rebuilt to face a moving camera, the
 * minimap keeping a single texture set when the device is made again, and
 * MeshHelper.CalculateTangents filling tangent and binormal data. Private state is read by
 * reflection where the tests need it. The tangent tests build small vertex and index buffers with
 * Triangle over a layout of position, normal, uv and tangent, with a binormal added in one test.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace CaveIn.Tests
{
    [Collection("Game")]
    public class RenderTests
    {
        readonly Game game;

        public RenderTests(GameFixture fixture)
        {
            game = fixture.Game;
        }

        [Fact]
        public void ANewCameraLooksFromItsDefaultPlace()
        {
            // A fresh camera with a quarter-pi field of view, 16:9 aspect and planes at 10 and
            // 2000; its View must match a look-at matrix built from its own positions, and
            // InverseView that matrix's inverse.
            Camera camera = new Camera(MathHelper.PiOver4, 16.0f / 9.0f, 10.0f, 2000.0f);
            Matrix view = Matrix.CreateLookAt(camera.ViewPosition, camera.LookAt, Vector3.Up);
            Assert.Equal(Matrix.Invert(view), camera.InverseView);
            Assert.Equal(view, camera.View);
        }

        [Fact]
        public void BillboardsTurnToTheCameraAsItMoves()
        {
            // Billboards renders with the game's shared camera, so its position and look-at are
            // saved here and put back in finally.
            Camera camera = CaveInGame.Camera;
            Vector3 position = camera.ViewPosition, lookAt = camera.LookAt;
            try
            {
                Billboards billboards = new Billboards(game);
                billboards.AddBillboard(Billboards.BillboardType.PushMe, Vector3.Zero);
                camera.LookAt = Vector3.Zero;
                camera.ViewPosition = new Vector3(0, 0, 500);
                billboards.Render();
                // Rendering once from +Z and then from +X checks that the second Render rebuilds
                // the quad for the new view instead of keeping the first.
                camera.ViewPosition = new Vector3(500, 0, 0);
                billboards.Render();

                // Seen from +X, the quad lies in the plane x = 0.
                FieldInfo field = typeof(Billboards).GetField("m_VertexArray", BindingFlags.NonPublic | BindingFlags.Instance);
                VertexPositionColorTexture[] vertices = (VertexPositionColorTexture[])field.GetValue(billboards);
                // The first six vertices are taken as the added billboard's quad; every X near 0
                // means it faces along the X axis.
                Assert.All(vertices.Take(6), v => Assert.Equal(0.0f, v.Position.X, 3));
            }
            finally
            {
                camera.ViewPosition = position;
                camera.LookAt = lookAt;
            }
        }

        [Fact]
        public void MiniMapKeepsOneTextureSetWhenTheDeviceIsMadeAgain()
        {
            CaveDataMap map = new CaveDataMap(new SpriteBatch(game.GraphicsDevice));
            map.OnCreateDevice();
            FieldInfo field = typeof(CaveDataMap).GetField("textureCaveMini", BindingFlags.NonPublic | BindingFlags.Instance);
            // Making the device again must leave exactly ten minimap textures in the private list,
            // not a second set added to the first.
            Assert.Equal(10, ((List<Texture2D>)field.GetValue(map)).Count);
        }

        /// <summary>
        /// Byte offsets: position 0 to 12, normal 12 to 24, uv 24 to 32, tangent 32 to 44, a stride
        /// of 44 bytes or 11 floats; a binormal at 44 makes 56 bytes or 14 floats.
        /// </summary>
        static readonly VertexElement[] PositionNormalTex =
        {
            new VertexElement(0, VertexElementFormat.Vector3, VertexElementUsage.Position, 0),
            new VertexElement(12, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(24, VertexElementFormat.Vector2, VertexElementUsage.TextureCoordinate, 0),
            new VertexElement(32, VertexElementFormat.Vector3, VertexElementUsage.Tangent, 0),
        };

        /// <summary>Vertices of 11 floats or more (position, normal, uv, ...): a triangle at the
        /// last three with its corners at 0, +X and +Y and the uvs (0,0), (1,0), (0,1).</summary>
        (VertexBuffer, IndexBuffer) Triangle(VertexDeclaration decl, int vertices)
        {
            // Stride in bytes over four gives floats per vertex, 11 or 14 for the layouts used
            // here.
            int floats = decl.VertexStride / 4;
            float[] data = new float[vertices * floats];
            for (int i = 0; i < vertices; i++)
                data[i * floats + 5] = 1.0f;   // normal +Z
            // The second-last vertex gets x = 1 (float 0) and u = 1 (float 6); the third-last
            // stays at the origin with uv (0,0).
            data[(vertices - 2) * floats + 0] = data[(vertices - 2) * floats + 6] = 1.0f;
            // The last vertex gets y = 1 (float 1) and v = 1 (float 7).
            data[(vertices - 1) * floats + 1] = data[(vertices - 1) * floats + 7] = 1.0f;
            VertexBuffer vb = new VertexBuffer(game.GraphicsDevice, decl, vertices, BufferUsage.None);
            vb.SetData(data);
            IndexBuffer ib = new IndexBuffer(game.GraphicsDevice, IndexElementSize.SixteenBits, 3, BufferUsage.None);
            // The three 16-bit indices point at the last three vertices, so only they form the
            // triangle.
            ib.SetData(new ushort[] { (ushort)(vertices - 3), (ushort)(vertices - 2), (ushort)(vertices - 1) });
            return (vb, ib);
        }

        [Fact]
        public void TangentsAddOnlyTheMissingBinormal()
        {
            VertexDeclaration decl = new VertexDeclaration(PositionNormalTex);
            (VertexBuffer vb, IndexBuffer ib) = Triangle(decl, 3);
            MeshHelper.CalculateTangents(ib, ref vb, ref decl, true, true, 0);

            VertexElement[] elements = decl.GetVertexElements();
            // The declaration already had a tangent, so there must be exactly one, with the
            // binormal appended at 44 for a 56-byte stride.
            Assert.Single(elements, e => e.VertexElementUsage == VertexElementUsage.Tangent);
            Assert.Equal(44, elements.Single(e => e.VertexElementUsage == VertexElementUsage.Binormal).Offset);
            Assert.Equal(56, decl.VertexStride);
        }

        [Fact]
        public void TangentsReachVerticesPast32767With16BitIndices()
        {
            // The binormal is already declared here, so the vertices are 14 floats and the call
            // has only values to fill in.
            VertexDeclaration decl = new VertexDeclaration(PositionNormalTex.Append(
                new VertexElement(44, VertexElementFormat.Vector3, VertexElementUsage.Binormal, 0)).ToArray());
            (VertexBuffer vb, IndexBuffer ib) = Triangle(decl, 32770);
            MeshHelper.CalculateTangents(ib, ref vb, ref decl, true, true, 0);

            float[] data = new float[vb.VertexCount * 14];
            vb.GetData(data);
            // Vertex 32768 is the +X corner; in 14-float vertices its tangent is floats 8 to 10
            // and its binormal 11 to 13.
            Assert.Equal(new[] { 1.0f, 0.0f, 0.0f }, data.Skip(32768 * 14 + 8).Take(3));   // tangent along U: +X
            Assert.Equal(new[] { 0.0f, 1.0f, 0.0f }, data.Skip(32768 * 14 + 11).Take(3));  // binormal along V: +Y
        }
    }
}
