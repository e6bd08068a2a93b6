using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;

// Stands in for the members that XNA 3.1's graphics types had and MonoGame's (XNA 4.0 API) lack,
// as C# 14 extension members on MonoGame's own types, handing on to what MonoGame has instead.
// They are declared outside any namespace so that they also reach the game's files that spell the
// graphics types out in full instead of importing Microsoft.Xna.Framework.Graphics (HowToScreen.cs,
// LocaleScreen.cs).
public static class GraphicsDeviceExtensions
{
    static readonly ConditionalWeakTable<GraphicsDevice, RenderState> renderStates = new ConditionalWeakTable<GraphicsDevice, RenderState>();
    static DepthStencilBuffer depthStencilBuffer;

    extension(GraphicsDevice device)
    {
        public RenderState RenderState
        {
            get { return renderStates.GetValue(device, d => new RenderState(d)); }
        }

        /// <summary>
        /// Only remembered: the depth that is used is the one of the render target set (see
        /// DepthStencilBuffer).
        /// </summary>
        public DepthStencilBuffer DepthStencilBuffer
        {
            get { return depthStencilBuffer; }
            set { depthStencilBuffer = value; }
        }

        /// <summary>
        /// MonoGame takes the declaration from the vertex buffer bound, so there is nothing to set.
        /// </summary>
        public VertexDeclaration VertexDeclaration
        {
            set { }
        }

        public VertexStreamCollection Vertices
        {
            get { return new VertexStreamCollection(device); }
        }

        public GraphicsDeviceCreationParameters CreationParameters
        {
            get { return new GraphicsDeviceCreationParameters(device.Adapter); }
        }

        public Texture GetRenderTarget(int index)
        {
            RenderTargetBinding[] bindings = device.GetRenderTargets();
            return index < bindings.Length ? bindings[index].RenderTarget : null;
        }

        /// <summary>
        /// Null sets the back buffer again.
        /// </summary>
        public void SetRenderTarget(int index, RenderTarget2D renderTarget)
        {
            device.SetRenderTarget(renderTarget);
        }

        public void SetRenderTarget(int index, RenderTargetCube renderTarget, CubeMapFace faceType)
        {
            device.SetRenderTarget(renderTarget, faceType);
        }
    }
}

public static class SpriteBatchExtensions
{
    extension(SpriteBatch batch)
    {
        public void Begin(SpriteBlendMode blendMode)
        {
            batch.Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None);
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            batch.GraphicsDevice.RenderState.SetSpriteBlend(blendMode);
            batch.Begin(sortMode, blendMode == SpriteBlendMode.AlphaBlend ? BlendState.NonPremultiplied : BlendState.Opaque);
        }
    }
}

public static class EffectExtensions
{
    // The pass begun last; CommitChanges applies it again so that parameters set since reach
    // the device.
    static EffectPass currentPass;

    // The effect begun last: as in XNA 3.1, a pass begins as the pass of the same index in that
    // effect's current technique.
    static Effect currentEffect;

    extension(Effect effect)
    {
        public void Begin()
        {
            currentEffect = effect;
        }

        public void End()
        {
        }

        public void CommitChanges()
        {
            if (currentPass != null)
            {
                currentPass.Apply();
            }
        }
    }

    extension(EffectPass pass)
    {
        public void Begin()
        {
            currentPass = pass;
            foreach (EffectTechnique technique in currentEffect.Techniques)
            {
                for (int i = 0; i < technique.Passes.Count; i++)
                {
                    if (technique.Passes[i] == pass)
                        currentPass = currentEffect.CurrentTechnique.Passes[i];
                }
            }
            currentPass.Apply();
        }

        public void End()
        {
            currentPass = null;
        }
    }
}

public static class RenderTargetExtensions
{
    // In MonoGame a render target is itself the texture.
    extension(RenderTarget2D renderTarget)
    {
        public Texture2D GetTexture()
        {
            return renderTarget;
        }
    }

    extension(RenderTargetCube renderTarget)
    {
        public TextureCube GetTexture()
        {
            return renderTarget;
        }
    }
}

public static class BufferExtensions
{
    extension(VertexBuffer buffer)
    {
        public int SizeInBytes
        {
            get { return buffer.VertexCount * buffer.VertexDeclaration.VertexStride; }
        }
    }

    extension(IndexBuffer buffer)
    {
        public int SizeInBytes
        {
            get { return buffer.IndexCount * (buffer.IndexElementSize == IndexElementSize.SixteenBits ? 2 : 4); }
        }
    }

    extension(VertexDeclaration declaration)
    {
        /// <summary>
        /// MonoGame declarations describe one stream.
        /// </summary>
        public int GetVertexStrideSize(int stream)
        {
            return declaration.VertexStride;
        }
    }

    extension(VertexElement element)
    {
        public short Stream
        {
            get { return 0; }
        }
    }

    extension(VertexPositionColorTexture)
    {
        public static int SizeInBytes
        {
            get { return VertexPositionColorTexture.VertexDeclaration.VertexStride; }
        }

        public static VertexElement[] VertexElements
        {
            get { return VertexPositionColorTexture.VertexDeclaration.GetVertexElements(); }
        }
    }
}

public static class ModelExtensions
{
    // XNA 3.1 kept a mesh's buffers on the mesh; MonoGame keeps them on each part. A mesh's
    // buffers are those of its first part.
    extension(ModelMesh mesh)
    {
        public VertexBuffer VertexBuffer
        {
            get { return mesh.MeshParts[0].VertexBuffer; }
        }

        public IndexBuffer IndexBuffer
        {
            get { return mesh.MeshParts[0].IndexBuffer; }
        }
    }

    // MonoGame's VertexOffset (in vertices) is carried as XNA 3.1's StreamOffset (in bytes);
    // the indices then need no base vertex on top of it.
    extension(ModelMeshPart part)
    {
        public int StreamOffset
        {
            get { return part.VertexOffset * part.VertexStride; }
        }

        public int BaseVertex
        {
            get { return 0; }
        }

        public VertexDeclaration VertexDeclaration
        {
            get { return part.VertexBuffer.VertexDeclaration; }
        }

        public int VertexStride
        {
            get { return part.VertexBuffer.VertexDeclaration.VertexStride; }
        }
    }
}

public static class PresentationParametersExtensions
{
    extension(PresentationParameters parameters)
    {
        public DepthFormat AutoDepthStencilFormat
        {
            get { return parameters.DepthStencilFormat; }
        }

        /// <summary>
        /// MonoGame has no switch of its own: the back buffer has depth unless its format is None.
        /// </summary>
        public bool EnableAutoDepthStencil
        {
            set
            {
                if (!value)
                {
                    parameters.DepthStencilFormat = DepthFormat.None;
                }
            }
        }

        public int MultiSampleQuality
        {
            get { return 0; }
        }

        public MultiSampleType MultiSampleType
        {
            get { return (MultiSampleType)parameters.MultiSampleCount; }
        }
    }
}
