// Stands in for XNA 3.1's Microsoft.Xna.Framework.Graphics.RenderState (GraphicsDevice.RenderState).
// Each setter builds the MonoGame state object it describes and sets it on the device: blending as
// a BlendState, depth as a DepthStencilState, culling as a RasterizerState.
namespace Microsoft.Xna.Framework.Graphics
{
    public class RenderState
    {
        readonly GraphicsDevice device;

        // XNA 3.1 kept the blend factors while blending was off; MonoGame's BlendState has no such
        // switch, so they are kept here. Defaults are XNA 3.1's.
        bool alphaBlendEnable;
        Blend sourceBlend = Blend.One;
        Blend destinationBlend = Blend.Zero;
        BlendFunction blendFunction = BlendFunction.Add;
        bool alphaTestEnable;

        internal RenderState(GraphicsDevice device)
        {
            this.device = device;
        }

        public bool AlphaBlendEnable { set { alphaBlendEnable = value; ApplyBlend(); } }
        public Blend SourceBlend { set { sourceBlend = value; ApplyBlend(); } }
        public Blend DestinationBlend { set { destinationBlend = value; ApplyBlend(); } }
        public BlendFunction BlendFunction { set { blendFunction = value; ApplyBlend(); } }

        /// <summary>
        /// No fixed-function alpha test in MonoGame's programmable pipeline; the flag is only kept.
        /// </summary>
        public bool AlphaTestEnable { set { alphaTestEnable = value; } }

        public bool DepthBufferEnable
        {
            set { DepthStencilState s = CopyDepth(); s.DepthBufferEnable = value; device.DepthStencilState = s; }
        }

        public bool DepthBufferWriteEnable
        {
            set { DepthStencilState s = CopyDepth(); s.DepthBufferWriteEnable = value; device.DepthStencilState = s; }
        }

        public CompareFunction DepthBufferFunction
        {
            set { DepthStencilState s = CopyDepth(); s.DepthBufferFunction = value; device.DepthStencilState = s; }
        }

        /// <summary>
        /// MonoGame's CullMode keeps XNA 3.1's names (None, CullClockwiseFace, CullCounterClockwiseFace).
        /// </summary>
        public CullMode CullMode
        {
            set { device.RasterizerState = new RasterizerState { CullMode = value }; }
        }

        /// <summary>
        /// XNA 3.1's SpriteBatch.Begin set these render states itself (SaveStateMode.None left them so).
        /// </summary>
        internal void SetSpriteBlend(SpriteBlendMode mode)
        {
            alphaBlendEnable = mode == SpriteBlendMode.AlphaBlend;
            if (alphaBlendEnable)
            {
                sourceBlend = Blend.SourceAlpha;
                destinationBlend = Blend.InverseSourceAlpha;
                blendFunction = BlendFunction.Add;
            }
        }

        void ApplyBlend()
        {
            if (!alphaBlendEnable)
            {
                device.BlendState = BlendState.Opaque;
                return;
            }
            device.BlendState = new BlendState
            {
                ColorSourceBlend = sourceBlend,
                AlphaSourceBlend = sourceBlend,
                ColorDestinationBlend = destinationBlend,
                AlphaDestinationBlend = destinationBlend,
                ColorBlendFunction = blendFunction,
                AlphaBlendFunction = blendFunction,
            };
        }

        // The device's depth state also changes behind this object (SpriteBatch sets its own), so
        // each setter starts from the state in force, as XNA 3.1's render states did.
        DepthStencilState CopyDepth()
        {
            DepthStencilState current = device.DepthStencilState;
            return new DepthStencilState
            {
                DepthBufferEnable = current.DepthBufferEnable,
                DepthBufferWriteEnable = current.DepthBufferWriteEnable,
                DepthBufferFunction = current.DepthBufferFunction,
            };
        }
    }
}
