using System;

// Stands in for XNA 3.1's Microsoft.Xna.Framework.Graphics.DepthStencilBuffer. MonoGame has no
// separate depth buffers: the depth belongs to the render target it goes with (the targets are
// created with a DepthFormat) or to the back buffer. This object only carries its lifetime, and
// GraphicsDevice.DepthStencilBuffer only remembers which one was set.
namespace Microsoft.Xna.Framework.Graphics
{
    public class DepthStencilBuffer : IDisposable
    {
        bool isDisposed;

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format)
        {
        }

        public DepthStencilBuffer(GraphicsDevice graphicsDevice, int width, int height, DepthFormat format,
            MultiSampleType multiSampleType, int multiSampleQuality)
        {
        }

        public bool IsDisposed { get { return isDisposed; } }

        public void Dispose()
        {
            isDisposed = true;
        }
    }
}
