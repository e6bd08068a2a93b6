/*
 * Holds one cave level as a grid of CaveTile objects indexed [x, z], along with the entity
 * descriptions, strings, template instances and static colliders that belong to it, and reads and
 * writes all of it as a sectioned text file. Load splits the file into one token list per section
 * and clears the old data. It then runs the section passes in a fixed order (header, map, tile
 * flags, entities, strings, templates) and builds colliders if asked. The map pass allocates the
 * grid and fills the free list, and the later passes index into that grid, so they depend on it
 * running first. During play, SetOccupied and SetNoDrop keep freeTileList holding only tiles that
 * are neither occupied nor no-drop, and GetFreeTile picks from it. GetTile recomputes the edge
 * bits of wall and pit tiles on every call, and the coordinate helpers convert between tile
 * indices and world positions 72 units apart.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace CaveIn
{
    public class CaveData
    {
        #region CaveDataChanges
        /// <summary>
        /// Save writes this after VERSION in the [TEMPLATES] section. ProcessTemplateTokens
        /// replaces it only when the loaded file has a VERSION pair; otherwise the previous value
        /// stays.
        /// </summary>
        public int TemplateVersion = 1;
        #endregion

        /// <summary>
        /// World units per tile edge. Tile (x, z) is centred at (x * 72, z * 72), so each tile
        /// reaches 36 units either side of its centre, which is the half-width
        /// CreateCollisionObjects uses.
        /// </summary>
        public const float sizeTile = 72.0f;

        public const float maxTileHeight = 100.0f;
        public const float maxTileDepth = -200.0f;

        /// <summary>
        /// Grid dimensions. Load zeroes them first and ProcessMapTokens sets them from the file,
        /// while the CaveSizeX and CaveSizeZ setters rebuild the grid.
        /// </summary>
        private int sizeX;
        private int sizeZ;
        /// <summary>
        /// Packed colour with one byte each of alpha, red, green and blue from the high byte down,
        /// as CaveColorInt's setter packs it and Save writes it in hex.
        /// </summary>
        private uint color;
        private string stringTitle;
        private string stringSubtitle;
        private string stringHint;
        private string stringMusic;
        /// <summary>
        /// Filled from the [STRINGS] section tokens that follow its count token.
        /// </summary>
        private List<string> stringList = new List<string>();
        /// <summary>
        /// Entity descriptions gathered first from map symbols and then from the [ENTITY] section,
        /// in that order.
        /// </summary>
        private List<EntityDesc> entitydesc = new List<EntityDesc>();
        /// <summary>
        /// Colliders built by CreateCollisionObjects. ClearData calls RemoveCollider on each one
        /// before emptying the list.
        /// </summary>
        private List<Collider> colliderList = new List<Collider>();
        /// <summary>
        /// Indexed [x, z]: GetLength(0) is the X size and GetLength(1) the Z size.
        /// </summary>
        private CaveTile[,] tiles;
        /// <summary>
        /// Tiles that can take a dropped item. As long as all changes go through SetOccupied and
        /// SetNoDrop, it holds only tiles that are not occupied and not no-drop, each at most once.
        /// </summary>
        private List<CaveTile> freeTileList = new List<CaveTile>();

        /// <summary>
        /// Template placements read from [TEMPLATES] and written back by Save. ClearData does not
        /// empty this list.
        /// </summary>
        private List<TemplateInstance> templateInstances = new List<TemplateInstance>();

        public int CaveSizeX
        {
            get { return sizeX; }
            // Any change rebuilds the grid through Reset and discards every tile, so setting both
            // sizes rebuilds it twice.
            set { sizeX = value; Reset(); }
        }
        public int CaveSizeZ
        {
            get { return sizeZ; }
            // Same rebuild as CaveSizeX.
            set { sizeZ = value; Reset(); }
        }
        public Vector4 CaveColor
        {
            get
            {
                // Unpacks the stored A R G B bytes into an R, G, B, A vector scaled to 0..1; for
                // example 0x80FF0000 gives (1, 0, 0, about 0.502).
                return new Vector4(
                    (float)((color >> 16) & 0xff) / 255.0f,
                    (float)((color >> 8) & 0xff) / 255.0f,
                    (float)((color) & 0xff) / 255.0f,
                    (float)((color >> 24) & 0xff) / 255.0f);

            }
        }
        public Color CaveColorInt
        {
            // Alpha is dropped on read, so the result comes back with whatever alpha the
            // three-byte Color constructor supplies. The setter stores the full value as A R G B.
            get
            {
                return new Color((byte)(color >> 16), (byte)(color >> 8), (byte)(color));
            }
            set { color = (uint)value.A << 24 | (uint)value.R << 16 | (uint)value.G << 8 | value.B; }
        }
        public String CaveTitle { get { return stringTitle; } }
        public String CaveSubtitle { get { return stringSubtitle; } }
        public String CaveHint { get { return stringHint; } }
        public String CaveMusic { get { return stringMusic; } }
        /// <summary>
        /// These properties hand out the live lists, so changes made through them change this
        /// cave's state directly.
        /// </summary>
        public List<String> StringList { get { return stringList; } }
        public List<EntityDesc> EntityDesc { get { return entitydesc; } }
        public List<CaveTile> FreeTileList { get { return freeTileList; } }
        public List<TemplateInstance> TemplateInstances { get { return templateInstances; } }

        public CaveData()
        {
        }

        /// <summary>
        /// Builds a blank 20 by 20 grid coloured brown.
        /// </summary>
        public void New()
        {
            // The sizes are set through the fields, not the size properties, so Reset runs only
            // once.
            this.sizeX = 20;
            this.sizeZ = 20;
            // Goes through the property so the colour is packed together with its alpha byte.
            this.CaveColorInt = Color.Brown;
            this.Reset();
        }

        /// <summary>
        /// Replaces the grid with fresh default tiles. Unlike ProcessMapTokens, it sets no tile
        /// coordinates, neighbour links or flags, and it leaves freeTileList, entities and
        /// colliders as they were.
        /// </summary>
        public void Reset()
        {
            this.tiles = new CaveTile[this.sizeX, this.sizeZ];
            for (int i = 0; i < this.sizeX; i++)
            {
                for (int j = 0; j < this.sizeZ; j++)
                {
                    this.tiles[i, j] = new CaveTile();
                }
            }
        }

        #region Access the surrounding tiles

        /// <summary>
        /// Returns null for coordinates outside the grid. For Wall and Pit tiles it also rewrites
        /// the subtype bits on every call, so callers see them matched to the current neighbours;
        /// tiles of other types come back unchanged.
        /// </summary>
        public CaveTile GetTile(int x, int z)
        {
            CaveTile t = null;
            if (x >= 0 && z >= 0 && x < this.tiles.GetLength(0) && z < tiles.GetLength(1))
            {
                t = this.tiles[x, z];
                if ((t.flags & CaveTiles.TypeMask) == CaveTiles.Wall ||
                    (t.flags & CaveTiles.TypeMask) == CaveTiles.Pit)
                {
                    // A neighbour off the grid is taken to be the tile itself, so a grid border
                    // never sets an edge bit.
                    CaveTile n = t;
                    CaveTile s = t;
                    CaveTile e = t;
                    CaveTile w = t;
                    if (z > 0) { n = this.tiles[x, z - 1]; }
                    if (z < this.sizeZ - 1) { s = this.tiles[x, z + 1]; }
                    if (x > 0) { w = this.tiles[x - 1, z]; }
                    if (x < this.sizeX - 1) { e = this.tiles[x + 1, z]; }

                    // The old subtype bits are cleared first, so a neighbour that has since
                    // changed type no longer leaves its bit set.
                    t.flags &= ~CaveTiles.SubTypeMask;
                    // A neighbour at z - 1 with a different type sets Corner_S, and one at z + 1
                    // sets Corner_N. For example, a wall at (3, 3) with flat ground at (3, 2) gets
                    // Corner_S.
                    if ((t.flags & CaveTiles.TypeMask) != (n.flags & CaveTiles.TypeMask))
                    {
                        t.flags |= CaveTiles.Corner_S;
                    }
                    if ((t.flags & CaveTiles.TypeMask) != (s.flags & CaveTiles.TypeMask))
                    {
                        t.flags |= CaveTiles.Corner_N;
                    }
                    // West is x - 1 and east is x + 1. Only the type bits are compared, so flags
                    // such as Flag_Occupied on either tile make no difference.
                    if ((t.flags & CaveTiles.TypeMask) != (w.flags & CaveTiles.TypeMask))
                    {
                        t.flags |= CaveTiles.Corner_W;
                    }
                    if ((t.flags & CaveTiles.TypeMask) != (e.flags & CaveTiles.TypeMask))
                    {
                        t.flags |= CaveTiles.Corner_E;
                    }

                    return t;
                }
            }

            return t;
        }

        /// <summary>
        /// Rounds each coordinate with Utils.RoundFloat and looks up that cell, with the same null
        /// result off the grid.
        /// </summary>
        public CaveTile GetTile(float x, float z)
        {
            return GetTile(Utils.RoundFloat(x), Utils.RoundFloat(z));
        }
        #endregion

        #region FreeTiles
        /// <summary>
        /// With bAnyRand set, the index is drawn from [0, Count-1]. Otherwise the list is sorted
        /// with CaveTileCompare, and the first tile is returned after it is given a new rand value.
        /// </summary>
        public CaveTile GetFreeTile(bool bAnyRand)
        {
            // An empty list gives null in both modes.
            if (freeTileList.Count == 0)
            {
                return null;
            }
            if (bAnyRand)
            {
                // Random.Next(n) returns values below n, so any tile in the list can be picked.
                int index = CaveInGame.GameData.Random.Next(freeTileList.Count);
                return freeTileList[index];
            }
            freeTileList.Sort(new CaveTileCompare());
            freeTileList[0].rand = CaveInGame.GameData.Random.Next();
            // The chosen tile is not removed from the list; it stays free until SetOccupied or
            // SetNoDrop takes it out.
            return freeTileList[0];
        }
        /// <summary>
        /// Sorts the free list with CaveTileCompare and returns the first tile, in that order,
        /// whose tileX lies in [x, x + w) and tileZ in [z, z + h); for x = 2 and w = 3 that is
        /// tileX 2, 3 or 4. Returns null when no free tile falls inside, including when w or h is
        /// zero or less.
        /// </summary>
        public CaveTile GetFreeTile(int x, int z, int w, int h)
        {
            if (freeTileList.Count == 0)
            {
                return null;
            }
            freeTileList.Sort(new CaveTileCompare());
            foreach (CaveTile t in freeTileList)
            {
                // Every tile visited up to and including the match gets a new rand value; tiles
                // after the match keep theirs.
                t.rand = CaveInGame.GameData.Random.Next();
                if (t.tileX >= x && t.tileX < x + w
                    && t.tileZ >= z && t.tileZ < z + h)
                {
                    return t;
                }
            }
            return null;
        }
        #endregion

        #region Validation
        public void ValidateCaveData()
        {

        }
        #endregion

        #region Tile Setters
        /// <summary>
        /// Uses the tile given by the entity's description, e.Desc.x and e.Desc.z.
        /// </summary>
        public void SetOccupied(Entity e, bool bOccupied)
        {
            SetOccupied(e.Desc.x, e.Desc.z, e, bOccupied);
        }

        /// <summary>
        /// Same as the entity overload with no entity, so freeing a tile this way also clears any
        /// entity stored there.
        /// </summary>
        public void SetOccupied(int x, int z, bool bOccupied)
        {
            SetOccupied(x, z, null, bOccupied);
        }

        /// <summary>
        /// Coordinates off the grid are ignored because GetTile returns null for them.
        /// </summary>
        public void SetOccupied(int x, int z, Entity e, bool bOccupied)
        {
            CaveTile t = GetTile(x, z);
            if (t == null)
            {
                return;
            }
            if (bOccupied)
            {
                // Marking a tile occupied records the entity, which may be null, and takes the
                // tile off the free list.
                t.entity = e;
                t.flags |= CaveTiles.Flag_Occupied;
                this.freeTileList.Remove(this.tiles[x, z]);
            }
            else
            {
                // A tile that is already free may already be in the list, so it is removed first
                // and the Add below cannot duplicate it.
                if ((t.flags & CaveTiles.Flag_Occupied) == 0)
                {
                    this.freeTileList.Remove(t);
                }
                t.entity = null;
                t.flags &= ~CaveTiles.Flag_Occupied;
                // A new rand value is drawn each time a tile is freed, before the tile goes back
                // into the list.
                t.rand = CaveInGame.GameData.Random.Next();
                // No-drop tiles are freed but do not re-enter the list here; SetNoDrop(false) puts
                // them back.
                if ((t.flags & CaveTiles.Flag_NoDrop) == 0)
                {
                    this.freeTileList.Add(t);
                }
            }
        }
        #endregion

        #region Tile Getters
        /// <summary>
        /// Out-of-range coordinates count as occupied, so callers checking for a free cell treat
        /// the map edge as blocked.
        /// </summary>
        public bool IsOccupied(int x, int z)
        {
            if (x >= 0 && z >= 0 && x < this.tiles.GetLength(0) && z < this.tiles.GetLength(1))
            {
                if ((this.tiles[x, z].flags & CaveTiles.Flag_Occupied) != 0)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// True only when the tile is in range, occupied, and holds this exact entity reference. A
        /// null e matches a tile that was occupied with no entity.
        /// </summary>
        public bool AmIOccupying(int x, int z, Entity e)
        {
            if (x >= 0 && z >= 0 && x < this.tiles.GetLength(0) && z < this.tiles.GetLength(1))
            {
                if (IsOccupied(x, z))
                {
                    if (this.tiles[x, z].entity == e)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Unlike the setters above, this method and the Checked and NoFall accessors below do no
        /// range check, so callers must pass coordinates inside the grid.
        /// </summary>
        public void SetChecked(int x, int z, bool bChecked)
        {
            if (bChecked)
            {
                this.tiles[x, z].flags |= CaveTiles.Flag_Checked;
            }
            else
            {
                this.tiles[x, z].flags &= ~CaveTiles.Flag_Checked;
            }
        }

        public bool IsChecked(int x, int z)
        {
            if ((this.tiles[x, z].flags & CaveTiles.Flag_Checked) != 0)
            {
                return true;
            }
            return false;
        }

        public void SetNoFall(int x, int z, bool bNoFall)
        {
            if (bNoFall)
            {
                this.tiles[x, z].flags |= CaveTiles.Flag_NoFall;
            }
            else
            {
                this.tiles[x, z].flags &= ~CaveTiles.Flag_NoFall;
            }
        }

        public bool IsNoFall(int x, int z)
        {
            if ((this.tiles[x, z].flags & CaveTiles.Flag_NoFall) != 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Out-of-range coordinates are ignored. Setting the flag takes the tile off the free list.
        /// Clearing it puts the tile back only when nothing occupies it, through
        /// SetOccupied(false), which also removes any leftover entry first and draws a new rand.
        /// </summary>
        public void SetNoDrop(int x, int z, bool bNoDrop)
        {
            CaveTile t = GetTile(x, z);

            if (t == null)
            {
                return;
            }

            if (bNoDrop)
            {
                t.flags |= CaveTiles.Flag_NoDrop;
                this.freeTileList.Remove(t);
            }
            else
            {
                t.flags &= ~CaveTiles.Flag_NoDrop;
                if (!IsOccupied(x, z))
                {
                    SetOccupied(x, z, false);
                }
            }
        }
        /// <summary>
        /// Off-grid coordinates report false here, whereas IsOccupied reports true for them.
        /// </summary>
        public bool IsNoDrop(int x, int z)
        {
            CaveTile t = GetTile(x, z);
            if (t == null)
            {
                return false;
            }
            else if ((t.flags & CaveTiles.Flag_NoDrop) != 0)
            {
                return true;
            }
            return false;
        }
        #endregion

        #region Coordinate Conversion
        /// <summary>
        /// Converts tile indices to the world position of the tile centre on the Y = 0 plane; tile
        /// (2, 3) maps to (144, 0, 216).
        /// </summary>
        public void GetWorldPosition(int x, int z, ref Vector3 world)
        {
            GetWorldPosition((float)x, (float)z, ref world);
        }
        public void GetWorldPosition(float x, float z, ref Vector3 world)
        {
            world.X = x * sizeTile;
            world.Y = 0.0f;
            world.Z = z * sizeTile;
        }

        /// <summary>
        /// The float overload already returns whole numbers, so these casts only change the type.
        /// </summary>
        public void GetTilePosition(ref int x, ref int z, Vector3 world)
        {
            float fx = 0.0f, fz = 0.0f;
            this.GetTilePosition(ref fx, ref fz, world);
            x = (int)fx;
            z = (int)fz;
        }
        /// <summary>
        /// Rounds to the nearest tile, with an exact half rounding down. X = 100 gives ceil(100 /
        /// 72 - 0.5) = ceil(0.889) = 1, X = 36 gives ceil(0) = 0, and X = 36.01 gives 1. The
        /// results can be negative or past the grid edge, since nothing here clamps them.
        /// </summary>
        public void GetTilePosition(ref float x, ref float z, Vector3 world)
        {
            x = (float)Math.Ceiling(world.X / sizeTile - 0.5f);
            z = (float)Math.Ceiling(world.Z / sizeTile - 0.5f);
        }
        #endregion

        #region Load/Save
        /// <summary>
        /// Loads from the configured media folder.
        /// </summary>
        public void Load(string filename, bool bBuildColliders)
        {
            Load(CaveInGame.Settings.MediaPath, filename, bBuildColliders);
        }

        public void Load(string path, string filename, bool bBuildColliders)
        {
            // The sizes are zeroed before anything else, so if the file is not found they stay at
            // zero while the old grid array stays allocated.
            sizeX = sizeZ = 0;

            // Both the media path and the storage-container path are turned to forward slashes
            // before File.Exists checks them.
            string strCaveFileName = Path.Combine(path, filename).Replace('\\', '/');
            // The media folder is tried first and the storage container second. When neither has
            // the file, only ClearData runs before returning, so the grid array and template
            // instances remain.
            if (!File.Exists(strCaveFileName))
            {
                //now try to see if we can open it from the storage container
                if (CaveInGame.HasValidStorage && CaveInGame.HasValidContainer)
                {
                    //file doesn't exist in media folder
                    StorageContainer container = CaveInGame.StorageContainer;
                    strCaveFileName = Path.Combine(container.Path, filename).Replace('\\', '/');
                    if (!File.Exists(strCaveFileName))
                    {
                        ClearData();
                        return;
                    }
                }
                else
                {
                    ClearData();
                    return;
                }
            }
            // True between an opening quote and its closing quote; inside a string, spaces, tabs
            // and semicolons are kept as part of the token.
            bool bBuildString = false;

            String line = String.Empty;
            String strToken = String.Empty;

            // One token list per section, indexed by the CaveFileSection value, so the six values
            // used here must lie within 0 to 5.
            List<String>[] lstTokens = new List<string>[6];
            lstTokens[(int)CaveFileSection.Header] = new List<String>();
            lstTokens[(int)CaveFileSection.Map] = new List<String>();
            lstTokens[(int)CaveFileSection.TileFlags] = new List<String>();
            lstTokens[(int)CaveFileSection.Entity] = new List<String>();
            lstTokens[(int)CaveFileSection.Strings] = new List<String>();
            lstTokens[(int)CaveFileSection.Templates] = new List<String>();

            // Tokens that come before the first section marker go to the header list.
            CaveFileSection currSection = CaveFileSection.Header;

            // Read the file line by line.
            StreamReader stream = new StreamReader(strCaveFileName);

            while ((line = stream.ReadLine()) != null)
            {
                for (int idx = 0; idx < line.Length; idx++)
                {
                    char currChar = line[idx];
                    // An opening quote starts a string token and is not itself stored.
                    if ((currChar == '"') && (!bBuildString))
                    {
                        bBuildString = true;
                        continue;
                    }

                    // Outside a string, a space, tab or semicolon ends a token, and the closing
                    // quote ends a string token. A quoted map row such as X;X stays one
                    // three-character token, whereas an unquoted 3 ;note yields just 3.
                    if (((!bBuildString) && ((currChar == ';') || (currChar == ' ') || (currChar == '\t')))
                        || ((currChar == '\n') || (currChar == '"')))
                    {
                        //token delimiter needs to store what we have and continue the loop
                        if ((strToken.Length > 0) || bBuildString)
                        {
                            AddToken(ref currSection, ref lstTokens, strToken);
                            strToken = String.Empty;
                            bBuildString = false;
                        }
                        // An unquoted semicolon starts a comment, so the rest of the line is
                        // skipped.
                        if (currChar == ';')
                        {
                            break;  //don't need to process rest of the line
                        }
                        else if (currChar == '\n')
                        {
                            break;
                        }
                        continue;
                    }

                    strToken += currChar;
                }

                // Flushes the last token of the line. An unclosed string also ends here, so a
                // string never spans two lines.
                if ((strToken.Length > 0) || bBuildString)
                {
                    AddToken(ref currSection, ref lstTokens, strToken);
                    strToken = String.Empty;
                    bBuildString = false;
                }
            }
            stream.Close();

            // Old data is cleared only after the whole file has been read, just before the section
            // passes.
            ClearData();

            //Process the tokens of each section
            ProcessHeaderTokens(ref lstTokens[(int)CaveFileSection.Header]);
            // The map pass must come before tile flags and entities, since it allocates the grid
            // those passes index and fills the free list that SetNoDrop edits. Each pass reads its
            // section's fixed leading tokens without checking that they are present.
            ProcessMapTokens(ref lstTokens[(int)CaveFileSection.Map]);
            ProcessTileFlagsTokens(ref lstTokens[(int)CaveFileSection.TileFlags]);
            ProcessEntityTokens(ref lstTokens[(int)CaveFileSection.Entity]);
            ProcessStringTokens(ref lstTokens[(int)CaveFileSection.Strings]);
            ProcessTemplateTokens(ref lstTokens[(int)CaveFileSection.Templates]);

            // Colliders are built only when asked for; otherwise colliderList stays empty after
            // ClearData.
            if (bBuildColliders)
            {
                CreateCollisionObjects();
            }

        }

        /// <summary>
        /// Saves into the configured media folder.
        /// </summary>
        public void Save(string filename)
        {
            Save(CaveInGame.Settings.MediaPath, filename);
        }

        public void Save(string path, string filename)
        {
            string strCaveFileName = Path.Combine(path, filename).Replace('\\', '/');

            // Any missing folders along the path are created first.
            if (!Directory.Exists(Path.GetDirectoryName(strCaveFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strCaveFileName));
            }
            StreamWriter stream = new StreamWriter(strCaveFileName);

            // The header always carries string-table index 0 for title, subtitle and hint and the
            // music name Music_Puzzle, which ProcessHeaderTokens reads back as three indices and a
            // name.
            stream.WriteLine("[HEADER]");
            stream.WriteLine("0");
            stream.WriteLine("0");
            stream.WriteLine("0");
            stream.WriteLine("Music_Puzzle");
            stream.WriteLine();
            stream.WriteLine("[MAP]");
            // Size and colour go in the order ProcessMapTokens removes them: X, Z, then colour.
            stream.WriteLine(this.CaveSizeX);
            stream.WriteLine(this.CaveSizeZ);
            // This writes the colour in hex as A R G B, which ProcessMapTokens reads back with
            // Convert.ToUInt32(..., 16).
            stream.WriteLine(Convert.ToString(this.color, 16));
            stream.WriteLine();

            // One quoted row per z, with X running along the row, matching how ProcessMapTokens
            // reads mapTokens[z][x].
            for (int z = 0; z < this.CaveSizeZ; z++)
            {
                stream.Write("\"");
                for (int x = 0; x < this.CaveSizeX; x++)
                {
                    // Types other than Flat, Wall, Stalactite and Pit are written as a space.
                    // Entities placed by map symbols are not written here, only through the
                    // [ENTITY] section.
                    switch (GetTile(x, z).flags & CaveTiles.TypeMask)
                    {
                        default:
                            stream.Write(" ");
                            break;
                        case CaveTiles.Flat:
                            stream.Write(" ");
                            break;
                        case CaveTiles.Wall:
                            stream.Write("X");
                            break;
                        case CaveTiles.Stalactite:
                            stream.Write("A");
                            break;
                        case CaveTiles.Pit:
                            stream.Write("O");
                            break;
                    }
                }
                stream.WriteLine("\"");
            }
            stream.WriteLine();

            // N is written in preference to #, so a tile that has both flags comes back without
            // Flag_AltColor.
            stream.WriteLine("[TILEFLAGS]");
            for (int z = 0; z < this.CaveSizeZ; z++)
            {
                stream.Write("\"");
                for (int x = 0; x < this.CaveSizeX; x++)
                {
                    if ((GetTile(x, z).flags & CaveTiles.Flag_NoDrop) != 0)
                    {
                        stream.Write("N");
                    }
                    else if ((GetTile(x, z).flags & CaveTiles.Flag_AltColor) != 0)
                    {
                        stream.Write("#");
                    }
                    else
                    {
                        stream.Write(" ");
                    }
                }
                stream.WriteLine("\"");
            }
            stream.WriteLine();

            stream.WriteLine("[ENTITY]");
            // The leading count token, which ProcessEntityTokens removes unread; the records that
            // follow are eight tokens each.
            stream.WriteLine("0");
            foreach (EntityDesc e in this.entitydesc)
            {
                // Types with no file name are written as a quoted " ", so they still make a token.
                // Load then treats them as an unrecognised type. Numbers are written as Load
                // parses them, in the invariant culture.
                stream.Write("\"" + GetEntityTypeString(e.type) + "\"");
                stream.Write("  ");
                stream.Write(e.x.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(e.fY.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(e.z.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(e.fParam1.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(e.fParam2.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(e.fParam3.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(e.fParam4.ToString(CultureInfo.InvariantCulture));
                stream.WriteLine();
            }
            stream.WriteLine();

            stream.WriteLine("[STRINGS]");
            // Strings are not saved. The count token is followed by a line holding only a space,
            // which the tokenizer drops, so a reload gives an empty StringList.
            stream.WriteLine("0");

            stream.WriteLine(" ");
            stream.WriteLine();

            stream.WriteLine("[TEMPLATES]");

            // VERSION and its number form the pair that ProcessTemplateTokens looks for before the
            // instance records.
            stream.Write("VERSION ");
            stream.WriteLine(TemplateVersion);

            // Eight tokens per instance, in the order ProcessTemplateTokens reads them back.
            foreach (TemplateInstance inst in TemplateInstances)
            {
                stream.Write(inst.Template.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.TemplateHash.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.X.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.Z.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.P1.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.P2.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.P3.ToString(CultureInfo.InvariantCulture));
                stream.Write("  ");
                stream.Write(inst.P4.ToString(CultureInfo.InvariantCulture));
                stream.WriteLine();
            }
            // A line of one space produces no token on load.
            stream.WriteLine(" ");

            stream.Close();
        }

        /// <summary>
        /// Empties the free list, the strings and the entity descriptions, and takes every owned
        /// collider out of the world. The tile grid, sizes, colour, header strings and template
        /// instances are left as they are.
        /// </summary>
        internal void ClearData()
        {
            this.freeTileList.Clear();
            this.stringList.Clear();
            this.entitydesc.Clear();
            foreach (Collider c in this.colliderList)
            {
                c.RemoveCollider();
            }
            this.colliderList.Clear();
        }

        /// <summary>
        /// Section markers change currSection and are not stored; every other token goes to the
        /// current section's list. The comparison does not look at quoting, so a quoted [MAP] also
        /// switches section.
        /// </summary>
        internal void AddToken(
            ref CaveFileSection currSection,
            ref List<String>[] tokenList,
            String token)
        {
            if (token == "[HEADER]")
            {
                currSection = CaveFileSection.Header;
                return;
            }

            if (token == "[MAP]")
            {
                currSection = CaveFileSection.Map;
                return;
            }

            if (token == "[TILEFLAGS]")
            {
                currSection = CaveFileSection.TileFlags;
                return;
            }

            if (token == "[ENTITY]")
            {
                currSection = CaveFileSection.Entity;
                return;
            }

            if (token == "[STRINGS]")
            {
                currSection = CaveFileSection.Strings;
                return;
            }

            if (token == "[TEMPLATES]")
            {
                currSection = CaveFileSection.Templates;
                return;
            }

            tokenList[(int)currSection].Add(token);
        }

        /// <summary>
        /// Returns 0 for anything Int32.Parse rejects, including fractions such as 3.5, blanks and
        /// values past the int range, so a bad number loads as 0 instead of failing.
        /// </summary>
        internal int ParseStringToInt(string str)
        {
            int value = 0;
            try
            {
                value = Int32.Parse(str, CultureInfo.InvariantCulture);
            }
            catch
            {
                value = 0;
            }
            return value;
        }

        /// <summary>
        /// Expects at least four tokens: three string-table indices for title, subtitle and hint,
        /// then the music name taken as written.
        /// </summary>
        internal void ProcessHeaderTokens(ref List<String> headerTokens)
        {
            int value = ParseStringToInt(headerTokens[0]);
            stringTitle = CaveInGame.GameData.StringTable[value];
            value = ParseStringToInt(headerTokens[1]);
            stringSubtitle = CaveInGame.GameData.StringTable[value];
            value = ParseStringToInt(headerTokens[2]);
            stringHint = CaveInGame.GameData.StringTable[value];
            stringMusic = headerTokens[3];
        }

        /// <summary>
        /// The first three map tokens are the X size, the Z size and the hex colour. They are
        /// removed so that mapTokens[z] is then row z. For example, the colour token ff204060 gives
        /// alpha 0xff, red 0x20, green 0x40 and blue 0x60.
        /// </summary>
        internal void ProcessMapTokens(ref List<String> mapTokens)
        {
            sizeX = ParseStringToInt(mapTokens[0]);
            sizeZ = ParseStringToInt(mapTokens[1]);
            color = Convert.ToUInt32(mapTokens[2], 16);

            mapTokens.RemoveAt(0);
            mapTokens.RemoveAt(0);
            mapTokens.RemoveAt(0);

            // Every tile is allocated before the link loop below, because each tile's links reach
            // forward to the tiles at j + 1 and i + 1.
            this.tiles = new CaveTile[sizeX, sizeZ];
            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeZ; j++)
                {
                    this.tiles[i, j] = new CaveTile();
                }
            }

            for (int i = 0; i < sizeX; i++)
            {
                for (int j = 0; j < sizeZ; j++)
                {
                    this.tiles[i, j].flags = CaveTiles.Flat;
                    this.tiles[i, j].entity = null;

                    this.tiles[i, j].tileX = i;
                    this.tiles[i, j].tileZ = j;
                    // Edge tiles get null links: nTile is j - 1, sTile is j + 1, eTile is i - 1
                    // and wTile is i + 1.
                    this.tiles[i, j].nTile = (j == 0) ? null : this.tiles[i, j - 1];
                    this.tiles[i, j].sTile = (j == this.sizeZ - 1) ? null : this.tiles[i, j + 1];
                    this.tiles[i, j].eTile = (i == 0) ? null : this.tiles[i - 1, j];
                    this.tiles[i, j].wTile = (i == this.sizeX - 1) ? null : this.tiles[i + 1, j];

                    // Each tile starts flat and free. SetOccupied(false) draws its rand and adds
                    // it to freeTileList, which ClearData emptied, so the list begins with every
                    // tile once.
                    SetOccupied(i, j, false);
                }
            }
            // Rows shorter than the width, or fewer rows than the height, leave the remaining
            // tiles flat and free.
            for (int z = 0; z < sizeZ && z < mapTokens.Count; z++)
            {
                for (int x = 0; x < sizeX && x < mapTokens[z].Length; x++)
                {
                    char ch = mapTokens[z][x];
                    // Walls and stalactites are made both no-drop and occupied.
                    if (ch == 'X')
                    {
                        this.tiles[x, z].flags = CaveTiles.Wall;
                        SetNoDrop(x, z, true);
                        SetOccupied(x, z, true);
                    }
                    else if (ch == 'O' || ch == '+' || ch=='@')
                    {
                        // Pits, including the + and @ pit-tile symbols, are no-drop but not
                        // occupied.
                        this.tiles[x, z].flags = CaveTiles.Pit;
                        SetNoDrop(x, z, true);
                        this.freeTileList.Remove(this.tiles[x, z]);
                    }
                    else if (ch == 'A')
                    {
                        this.tiles[x, z].flags = CaveTiles.Stalactite;
                        SetNoDrop(x, z, true);
                        SetOccupied(x, z, true);
                    }
                    else if (ch == 'N' || ch == 'L' || ch=='Z')
                    {
                        // N, L and Z leave the floor flat but no-drop; L and Z also add a LightRay
                        // further down.
                        this.tiles[x, z].flags = CaveTiles.Flat;
                        SetNoDrop(x, z, true);
                    }
                    else if (ch == '#')
                    {
                        // This replaces the flags with Flag_AltColor alone, with no type value
                        // OR'd in.
                        this.tiles[x, z].flags = CaveTiles.Flag_AltColor;
                    }
                    else if (ch == ':')
                    {
                        // Fixed steam timing: a delay of 5 before spouting and a burst lasting 3.
                        this.tiles[x, z].flags = CaveTiles.Flag_Steam;
                        EntityDesc desc = new EntityDesc();
                        desc.type = EntityType.Steam;
                        desc.x = x;
                        desc.y = 0;
                        desc.z = z;
                        desc.fParam1 = 5; //delay till spouts steam
                        desc.fParam2 = 3; //duration steam burst
                        desc.iParam3 = 0; //volume
                        desc.iParam4 = 0; //radius
                        entitydesc.Add(desc);
                    }
                    else if (ch == ';')
                    {
                        this.tiles[x, z].flags = CaveTiles.Flag_Steam;
                        EntityDesc desc = new EntityDesc();
                        desc.type = EntityType.Steam;
                        desc.x = x;
                        desc.y = 0;
                        desc.z = z;
                        // A semicolon reaches here only inside a quoted row, since an unquoted one
                        // starts a comment. The delay falls in [3, 5) and the duration in [2, 8)
                        // because NextDouble is in [0, 1); a draw of 0.5 gives 4 for the delay and
                        // 5 for the duration.
                        desc.fParam1 = (float)CaveInGame.GameData.Random.NextDouble() * 2.0f + 3.0f; //delay till spouts steam
                        desc.fParam2 = (float)CaveInGame.GameData.Random.NextDouble() * 6.0f + 2.0f; //duration steam burst
                        desc.iParam3 = 0; //volume
                        desc.iParam4 = 0; //radius
                        entitydesc.Add(desc);
                    }
                    else
                    {
                        // Any other character, including the entity symbols handled below, leaves
                        // flat floor.
                        this.tiles[x, z].flags = CaveTiles.Flat;
                    }

                    // The checks below are separate from the tile chain above, so one character
                    // can both set the tile and add an entity.
                    if (ch >= '1' && ch <= '9' || ch == '0')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Rock;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        // Digits 1 to 9 map to 0 to 8, and 0 maps to 9; for example, 3 gives 2.
                        e.param4 = ch == '0' ? 9 : ch - '1';
                        entitydesc.Add(e);
                    }
                    // P and Q differ only in iParam1 (0 or 1) and iParam4 (-1 or -2).
                    if (ch == 'P')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Miner;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.iParam1 = 0;  //Controller
                        e.iParam2 = 0;  //personality
                        e.iParam3 = -1; //inventory 1
                        e.iParam4 = -1; //inventory 2
                        entitydesc.Add(e);
                    }
                    if (ch == 'Q')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Miner;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.iParam1 = 1;  //Controller
                        e.iParam2 = 0;  //personality
                        e.iParam3 = -1; //inventory 1
                        e.iParam4 = -2; //inventory 2 (item1)
                        entitydesc.Add(e);
                    }
                    if (ch == 'M')  //Cook
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Miner;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0; //personality
                        e.param2 = 10; //skill
                        e.iParam3 = -1; //inventory 1
                        e.iParam4 = 2; //inventory 2 (hack... cook is at the top of the stairs, not the bottom)
                        entitydesc.Add(e);
                    }
                    if (ch == 'C')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Trigger_Collapse;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.fParam1 = 1;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == 'R')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Cart;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.fParam1 = 1;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == 'U')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.ExtraLife;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == 'S')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Save;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == 'G')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.GasCloud;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    // D and * both add dynamite, with param3 set to 1 for D and 0 for *.
                    if (ch == 'D' || ch == '*')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Dynamite;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = (ch=='D') ? 1 : 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == 'L' || ch=='Z')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.LightRay;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        // param1 is 1 for Z and 0 for L.
                        e.param1 = (ch == 'Z') ? 1 : 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == '+' || ch=='@')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.PitTile;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        // param3 is 0 for + and 1 for @.
                        e.param3 = (ch == '+') ? 0 : 1;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == '$')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.Diamond;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        e.param4 = 0;
                        entitydesc.Add(e);
                    }
                    if (ch == '>' || ch == '<' || ch == 'V' || ch == '^')
                    {
                        EntityDesc e = new EntityDesc();
                        e.type = EntityType.RockThrower;
                        e.x = x;
                        e.y = 0;
                        e.z = z;
                        e.param1 = 0;
                        e.param2 = 0;
                        e.param3 = 0;
                        // Angles: > gives 90, < gives 270, V gives 0 and ^ gives 180.
                        if (ch == '>')
                        {
                            e.fParam4 = 90.0f;
                        }
                        else if (ch == '<')
                        {
                            e.fParam4 = 270.0f;
                        }
                        else if (ch == 'V')
                        {
                            e.fParam4 = 0;
                        }
                        else if (ch == '^')
                        {
                            e.fParam4 = 180.0f;
                        }
                        entitydesc.Add(e);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the map pass. N marks the tile no-drop and takes it off the free list, and #
        /// ORs in Flag_AltColor without touching the type bits set from the map. Other characters
        /// change nothing, and short or missing rows leave tiles as the map pass made them.
        /// </summary>
        internal void ProcessTileFlagsTokens(ref List<String> tileTokens)
        {
            for (int z = 0; z < sizeZ && z < tileTokens.Count; z++)
            {
                for (int x = 0; x < sizeX && x < tileTokens[z].Length; x++)
                {
                    char ch = tileTokens[z][x];
                    if (ch == 'N')
                    {
                        SetNoDrop(x, z, true);
                    }
                    else if (ch == '#')
                    {
                        this.tiles[x, z].flags |= CaveTiles.Flag_AltColor;
                    }
                }
            }
        }

        /// <summary>
        /// Each record is eight tokens: type name, x, y, z and four parameters. A record whose name
        /// matches none below keeps the type a new EntityDesc starts with and is still added.
        /// </summary>
        internal void ProcessEntityTokens(ref List<String> entityTokens)
        {
            //remove the leading count token (Save writes 0)
            entityTokens.RemoveAt(0);

            // Count > 7 means a full eight-token record remains; a trailing partial record is left
            // unread.
            while (entityTokens.Count > 7)
            {
                String strType = entityTokens[0];
                EntityDesc entity = new EntityDesc();
                // PLAYER and MINER both give Miner.
                if (strType == "PLAYER" || strType == "MINER")
                {
                    entity.type = EntityType.Miner;
                }
                else
                    if (strType == "TRIGGER_CAMERA")
                    {
                        entity.type = EntityType.Trigger_Camera;
                    }
                    else
                        if (strType == "TRIGGER_CAMERASHAKE")
                        {
                            entity.type = EntityType.Trigger_CameraShake;
                        }
                        else
                            if (strType == "TRIGGER_COLLAPSE")
                            {
                                entity.type = EntityType.Trigger_Collapse;
                            }
                            else
                                if (strType == "TRIGGER_EXITLEVEL")
                                {
                                    entity.type = EntityType.Trigger_ExitLevel;
                                }
                                else
                                    if (strType == "TRIGGER_PLAYERSELECT")
                                    {
                                        entity.type = EntityType.Trigger_PlayerSelect;
                                    }
                                    else
                                        if (strType == "TRIGGER_TEXT")
                                        {
                                            entity.type = EntityType.Trigger_Text;
                                        }
                                        else
                                            if (strType == "TRIGGER_CAVEIN")
                                            {
                                                entity.type = EntityType.Trigger_CaveIn;
                                            }
                                            else
                                                if (strType == "TRIGGER_SURVIVAL")
                                                {
                                                    entity.type = EntityType.Trigger_Survival;
                                                }
                                                else
                                                    if (strType == "TRIGGER_BATTLE")
                                                    {
                                                        entity.type = EntityType.Trigger_Battle;
                                                    }
                                                    else
                                                        if (strType == "TRIGGER_BLACKOUT")
                                                        {
                                                            entity.type = EntityType.Trigger_BlackOut;
                                                        }
                                                        else
                                                            if (strType == "TRIGGER_SPAWNROCK")
                                                            {
                                                                entity.type = EntityType.Trigger_SpawnRock;
                                                            }
                                                            else
                                                                if (strType == "TRIGGER_PUSHER")
                                                                {
                                                                    entity.type = EntityType.Trigger_Pusher;
                                                                }
                                                                else
                                                                    if (strType == "TRIGGER_KICKME")
                                                                    {
                                                                        entity.type = EntityType.Trigger_KickMe;
                                                                    }
                                                                    else
                                                                        if (strType == "TRIGGER_PUSHME")
                                                                        {
                                                                            entity.type = EntityType.Trigger_PushMe;
                                                                        }
                                                                        else
                                                                            if (strType == "TRIGGER_USEME")
                                                                            {
                                                                                entity.type = EntityType.Trigger_UseMe;
                                                                            }
                                                                            else
                                                                                if (strType == "TRIGGER_CRUMBLER")
                                                                                {
                                                                                    entity.type = EntityType.Trigger_Crumbler;
                                                                                }
                                                                                else
                                                                                    if (strType == "ROCK")
                                                                                    {
                                                                                        entity.type = EntityType.Rock;
                                                                                    }
                                                                                    else
                                                                                        if (strType == "ROCK_THROWER")
                                                                                        {
                                                                                            entity.type = EntityType.RockThrower;
                                                                                        }
                                                                                        else
                                                                                            if (strType == "DYNAMITE")
                                                                                            {
                                                                                                entity.type = EntityType.Dynamite;
                                                                                            }
                                                                                            else
                                                                                                if (strType == "LIGHTRAY")
                                                                                                {
                                                                                                    entity.type = EntityType.LightRay;
                                                                                                }
                                                                                                else
                                                                                                    if (strType == "PITTILE")
                                                                                                    {
                                                                                                        entity.type = EntityType.PitTile;
                                                                                                    }
                                                                                                    else
                                                                                                        if (strType == "DIAMOND")
                                                                                                        {
                                                                                                            entity.type = EntityType.Diamond;
                                                                                                        }
                                                                                                        else
                                                                                                            if (strType == "STEAM")
                                                                                                            {
                                                                                                                entity.type = EntityType.Steam;
                                                                                                            }
                                                                                                            else
                                                                                                                if (strType == "GASCLOUD")
                                                                                                                {
                                                                                                                    entity.type = EntityType.GasCloud;
                                                                                                                }
                                                                                                                else
                                                                                                                    if (strType == "EXTRALIFE")
                                                                                                                    {
                                                                                                                        entity.type = EntityType.ExtraLife;
                                                                                                                    }
                                                                                                                    else
                                                                                                                        if (strType == "COLLAPSE")
                                                                                                                        {
                                                                                                                            entity.type = EntityType.Collapse;
                                                                                                                        }

                // x and z go through ParseStringToInt, so they must be whole numbers, while y and
                // the parameters go through ProcessParamToken.
                entity.x = ParseStringToInt(entityTokens[1]);
                entity.z = ParseStringToInt(entityTokens[3]);
                ProcessParamToken(entityTokens[2], out entity.y);
                ProcessParamToken(entityTokens[4], out entity.param1);
                ProcessParamToken(entityTokens[5], out entity.param2);
                ProcessParamToken(entityTokens[6], out entity.param3);
                ProcessParamToken(entityTokens[7], out entity.param4);

                // Drops the eight tokens just read so that the next record starts at index 0.
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);
                entityTokens.RemoveAt(0);

                this.entitydesc.Add(entity);
                //---------------------------------------------------------------------------------------------
                // Extra Stuff
                //---------------------------------------------------------------------------------------------
                if (strType == "STEAM")
                {
                    this.tiles[entity.x, entity.z].flags = CaveTiles.Flag_Steam;
                }
                if (strType == "PITTILE")
                {
                    this.tiles[entity.x, entity.z].flags = CaveTiles.Pit;
                }
            }
        }

        /// <summary>
        /// Returns false and 0 for null, empty or unparseable text. Each f is turned into 0 first,
        /// so 1.5f parses as 1.50, which is 1.5. The value passes through float, so it carries
        /// single precision: 0.1 comes out as about 0.10000000149.
        /// </summary>
        public static bool ProcessParamToken(string strParam, out double fParam)
        {
            if (string.IsNullOrEmpty(strParam))
            {
                fParam = 0;
                return false;
            }
            string strTemp = strParam.Replace('f', '0');

            try
            {
                fParam = float.Parse(strTemp, CultureInfo.InvariantCulture);
            }
            catch
            {
                // Reached only when float.Parse throws; the integer parse is a second try on the
                // same text.
                int iParam = 0;
                try
                {
                    iParam = int.Parse(strTemp, CultureInfo.InvariantCulture);
                    fParam = (float)iParam;
                }
                catch
                {
                    fParam = 0;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Every remaining token becomes one string, in file order.
        /// </summary>
        internal void ProcessStringTokens(ref List<String> stringTokens)
        {
            //remove the leading count token (Save writes 0)
            stringTokens.RemoveAt(0);

            while (stringTokens.Count > 0)
            {
                this.stringList.Add(stringTokens[0]);
                stringTokens.RemoveAt(0);
            }
        }

        internal void ProcessTemplateTokens(ref List<String> templateTokens)
        {
            #region CaveDataChanges

            // VERSION is optional, and when present its number replaces TemplateVersion. int.Parse
            // here throws on a bad number instead of defaulting to 0 as ParseStringToInt does.
            if (templateTokens.Count >= 2 && templateTokens[0]=="VERSION")
            {
                TemplateVersion = int.Parse(templateTokens[1], CultureInfo.InvariantCulture);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
            }

            // Eight tokens per instance: template, hash, X and Z as integers and P1 to P4 as
            // doubles, all in the invariant culture. Fewer than eight left over are ignored, and
            // instances are appended to the list as it stands.
            while (templateTokens.Count >= 8)
            {
                TemplateInstance instance = new TemplateInstance(0, 0, 0, 0, 0, 0, 0, 0);

                instance.Template = int.Parse(templateTokens[0], CultureInfo.InvariantCulture);
                instance.TemplateHash = int.Parse(templateTokens[1], CultureInfo.InvariantCulture);
                instance.X = int.Parse(templateTokens[2], CultureInfo.InvariantCulture);
                instance.Z = int.Parse(templateTokens[3], CultureInfo.InvariantCulture);
                instance.P1 = double.Parse(templateTokens[4], CultureInfo.InvariantCulture);
                instance.P2 = double.Parse(templateTokens[5], CultureInfo.InvariantCulture);
                instance.P3 = double.Parse(templateTokens[6], CultureInfo.InvariantCulture);
                instance.P4 = double.Parse(templateTokens[7], CultureInfo.InvariantCulture);

                TemplateInstances.Add(instance);

                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);
                templateTokens.RemoveAt(0);

            }
            #endregion
        }

        /// <summary>
        /// Each horizontal run of Wall or Stalactite tiles in a row becomes one static collider,
        /// 100 units tall and centred 50 units up. Any other tile ends the run.
        /// </summary>
        internal void CreateCollisionObjects()
        {
            // ClearData, which Load runs before this, has already removed the previous colliders
            // from the world.
            this.colliderList.Clear();
            Collider c = null;

            for (int z = 0; z < sizeZ; z++)
            {
                // A run never continues onto the next row.
                c = null;
                for (int x = 0; x < sizeX; x++)
                {
                    CaveTile tile = GetTile(x, z);
                    if ((tile.flags & CaveTiles.TypeMask) == CaveTiles.Wall
                        || (tile.flags & CaveTiles.TypeMask) == CaveTiles.Stalactite)
                    {
                        if (c == null)
                        {
                            // A new run starts as one tile, centred on that tile at height 50 with
                            // half-extents 36, 50, 36, so it spans the tile's 72-unit width and
                            // 100 units of height.
                            Vector3 pos = new Vector3(CaveData.sizeTile * x, 50.0f, CaveData.sizeTile * z);
                            c = new Collider(null, pos, new Vector3(36.0f, 50.0f, 36.0f));
                            c.AddWorldCollider();
                            c.Static = true;
                            this.colliderList.Add(c);
                        }
                        else
                        {
                            // Each further tile widens the box by 36 on each side and moves its
                            // centre 36 along X. For three walls from x = 2, the first box is
                            // centred at X = 144. After two more tiles, extents.X is 108 and the
                            // centre is 72 further at 216, so the box covers 108 to 324, the outer
                            // edges of tiles 2 and 4.
                            Vector3 e = c.Extents;
                            Vector3 o = c.Offset;
                            e.X += 36.0f;
                            o.X += 36.0f;
                            c.Extents = e;
                            c.Offset = o;
                        }
                    }
                    else
                    {
                        c = null;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the [ENTITY] name that Save writes for each type, matching the names
        /// ProcessEntityTokens accepts. An unlisted type gets an empty string, which Save writes as
        /// a pair of quotes; that still forms one token, and Load treats it as an unrecognised
        /// type.
        /// </summary>
        internal string GetEntityTypeString(EntityType type)
        {
            switch (type)
            {
                case EntityType.Unknown:
                    return (" ");
                case EntityType.Miner:
                    return ("MINER");
                case EntityType.Rock:
                    return ("ROCK");
                case EntityType.Save:
                    return (" ");
                case EntityType.ExtraLife:
                    return ("EXTRALIFE");
                case EntityType.RockThrower:
                    return ("ROCK_THROWER");
                case EntityType.Dynamite:
                    return ("DYNAMITE");
                case EntityType.Collapse:
                    return ("COLLAPSE");
                case EntityType.Cart:
                    return (" ");
                case EntityType.Light:
                    return (" ");
                case EntityType.LightRay:
                    return ("LIGHTRAY");
                case EntityType.PitTile:
                    return ("PITTILE");
                case EntityType.Diamond:
                    return ("DIAMOND");
                case EntityType.CameraMan:
                    return (" ");
                case EntityType.Steam:
                    return ("STEAM");
                case EntityType.GasCloud:
                    return ("GASCLOUD");
                case EntityType.Beaker:
                    return (" ");
                case EntityType.Clock:
                    return (" ");
                case EntityType.DynamiteStick:
                    return (" ");
                case EntityType.SpeedUp:
                    return (" ");
                case EntityType.RockBlast:
                    return (" ");
                case EntityType.Trigger_ExitLevel:
                    return ("TRIGGER_EXITLEVEL");
                case EntityType.Trigger_Camera:
                    return ("TRIGGER_CAMERA");
                case EntityType.Trigger_CameraShake:
                    return ("TRIGGER_CAMERASHAKE");
                case EntityType.Trigger_Collapse:
                    return ("TRIGGER_COLLAPSE");
                case EntityType.Trigger_Text:
                    return ("TRIGGER_TEXT");
                case EntityType.Trigger_PlayerSelect:
                    return ("TRIGGER_PLAYERSELECT");
                case EntityType.Trigger_CaveIn:
                    return ("TRIGGER_CAVEIN");
                case EntityType.Trigger_Survival:
                    return ("TRIGGER_SURVIVAL");
                case EntityType.Trigger_Battle:
                    return ("TRIGGER_BATTLE");
                case EntityType.Trigger_BlackOut:
                    return ("TRIGGER_BLACKOUT");
                case EntityType.Trigger_Pusher:
                    return ("TRIGGER_PUSHER");
                case EntityType.Trigger_SpawnRock:
                    return ("TRIGGER_SPAWNROCK");
                case EntityType.Trigger_Kicker:
                    return (" ");
                case EntityType.Trigger_RockThrowerUse:
                    return (" ");
                case EntityType.Trigger_Kill:
                    return (" ");
                case EntityType.Trigger_Explosion:
                    return (" ");
                case EntityType.Trigger_Danger:
                    return (" ");
                case EntityType.Trigger_KickMe:
                    return ("TRIGGER_KICKME");
                case EntityType.Trigger_PushMe:
                    return ("TRIGGER_PUSHME");
                case EntityType.Trigger_UseMe:
                    return ("TRIGGER_USEME");
                case EntityType.Trigger_Crumbler:
                    return ("TRIGGER_CRUMBLER");
                default:
                    return ("");
            }
        }
        #endregion
    }
}
