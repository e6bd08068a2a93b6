// Stands in for XNA 3.1's Microsoft.Xna.Framework.Graphics.VertexStreamCollection and VertexStream
// (GraphicsDevice.Vertices[0].SetSource). MonoGame binds a vertex buffer with its own declaration,
// so a stream is that buffer bound from the given byte offset on.
namespace Microsoft.Xna.Framework.Graphics
{
    public class VertexStreamCollection
    {
        readonly GraphicsDevice device;

        internal VertexStreamCollection(GraphicsDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// The game only uses stream 0, the only one MonoGame's SetVertexBuffer binds.
        /// </summary>
        public VertexStream this[int index] { get { return new VertexStream(device); } }
    }

    public class VertexStream
    {
        readonly GraphicsDevice device;

        internal VertexStream(GraphicsDevice device)
        {
            this.device = device;
        }

        public void SetSource(VertexBuffer vb, int offsetInBytes, int vertexStride)
        {
            device.SetVertexBuffer(vb, offsetInBytes / vertexStride);
        }
    }

    /// <summary>
    /// Stands in for XNA 3.1's GraphicsDeviceCreationParameters (GraphicsDevice.CreationParameters).
    /// </summary>
    public class GraphicsDeviceCreationParameters
    {
        internal GraphicsDeviceCreationParameters(GraphicsAdapter adapter)
        {
            Adapter = adapter;
        }

        public GraphicsAdapter Adapter { get; }
    }
}
