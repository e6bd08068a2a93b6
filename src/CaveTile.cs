using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    /// <summary>
    /// A grid cell linked to its four neighbours; a null neighbour link counts as blocked when
    /// tiles are compared.
    /// </summary>
    public class CaveTile
    {
        public CaveTiles flags;//stores ONLY flags
        public Entity entity;//stores entity in the tile
        public int tileX;
        public int tileZ;
        public int rand;
        public CaveTile nTile;
        public CaveTile sTile;
        public CaveTile eTile;
        public CaveTile wTile;

    }
}
