// Stands in for XNA 3.1's Microsoft.Xna.Framework.Net (Xbox Live networking). The game imports the
// namespace but uses nothing from it; this type only makes the namespace exist.
namespace Microsoft.Xna.Framework.Net
{
    internal static class NetworkPlaceholder
    {
    }
}
