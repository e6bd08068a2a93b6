namespace CaveIn
{

using System.Collections;
using System.Collections.Generic;

    // Compares two tiles in the cavegen algorithm
    public class CaveTileCompare : IComparer<CaveTile>
    {
        public CaveTileCompare()
        {
        }

        ~CaveTileCompare()
        {
        }

        // Compares the number of filled neighbours 
        // of tile x and tile y in that order
        // Neither x nor y may be null, since their neighbour links are read without a check.
        public int Compare(CaveTile x, CaveTile y)
        {
            // calculate neighbour fills for x
            int xFilled = 0;

            // A neighbour adds one to the count if it is missing, holds an entity, or has a wall,
            // floor or slope flag set.
            if (x.nTile == null || x.nTile.entity != null ||
                (x.nTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                xFilled++;

            if (x.sTile == null || x.sTile.entity != null ||
                (x.sTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                xFilled++;

            if (x.eTile == null || x.eTile.entity != null ||
                (x.eTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                xFilled++;

            if (x.wTile == null || x.wTile.entity != null ||
                (x.wTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                xFilled++;

            // calculate neighbour fills for y

            int yFilled = 0;

            if (y.nTile == null || y.nTile.entity != null ||
                (y.nTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                yFilled++;

            if (y.sTile == null || y.sTile.entity != null ||
                (y.sTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                yFilled++;

            if (y.eTile == null || y.eTile.entity != null ||
                (y.eTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                yFilled++;

            if (y.wTile == null || y.wTile.entity != null ||
                (y.wTile.flags & (CaveTiles.WALLTILE | CaveTiles.FLOORTILE | CaveTiles.SLOPETILE)) != 0
                )
                yFilled++;

            // check the case when the neighbour counts are unequal
            if (xFilled < yFilled)
                return -1;
            // Tiles with fewer blocked neighbours sort first, so the count ranges 0 to 4 and only
            // ties reach the rand check.
            if (xFilled > yFilled)
                return 1;

            // check the case when the neighbour counts are equal
            if (xFilled == yFilled)
            {
                // Ties on count are broken by rand, so equal counts get a random but consistent
                // order while rand stays unchanged during a sort.
                if (x.rand < y.rand)
                    return -1;
                if (x.rand > y.rand)
                    return 1;
                // Returning 0 only when both count and rand match keeps the comparer consistent
                // for sorting.
                if (x.rand == y.rand)
                    return 0;
            }

            // this line of code should never be reached
            return 0;
        }
    }
}
