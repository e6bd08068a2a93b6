// Stands in for XNA 3.1's Microsoft.Xna.Framework.Graphics enums SpriteBlendMode, SaveStateMode and
// MultiSampleType, which MonoGame (XNA 4.0 API) replaced by BlendState and MultiSampleCount.
namespace Microsoft.Xna.Framework.Graphics
{
    /// <summary>
    /// SpriteBatch blending as XNA 3.1 had it; SpriteBatchExtensions hands it on as a BlendState.
    /// </summary>
    public enum SpriteBlendMode
    {
        /// <summary>No blending: BlendState.Opaque.</summary>
        None,
        /// <summary>Alpha not premultiplied (SourceAlpha, InverseSourceAlpha): BlendState.NonPremultiplied.</summary>
        AlphaBlend,
    }

    /// <summary>
    /// Whether SpriteBatch restored the device state after End. MonoGame's SpriteBatch never does,
    /// which is what None meant.
    /// </summary>
    public enum SaveStateMode
    {
        None,
    }

    /// <summary>
    /// Multisampling as XNA 3.1 named it; the value is MonoGame's MultiSampleCount (0 = None).
    /// </summary>
    public enum MultiSampleType
    {
        None = 0,
    }
}
