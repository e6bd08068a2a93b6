using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace CaveIn
{
    public enum CaveFileSection
    {
        Header,
        Map,
        TileFlags,
        Entity,
        Strings,
        Templates,
    }


    /// <summary>
    /// Low nibble is the tile type, next nibble the corner bits, high byte the flags. Test the type
    /// with TypeMask; Stalactite is 4 and fits within it.
    /// </summary>
    public enum CaveTiles
    {
        Flat = 0,
        Wall = 1,
        Pit = 2,
        Stalactite = 4,

        Corner_N = 1<<4,
        Corner_E = 1<<5,
        Corner_S = 1<<6,
        Corner_W = 1<<7,

        Flag_NoDrop = 1<<8,
        Flag_Occupied = 1<<9,
        Flag_Checked = 1<<10,
        Flag_NoFall = 1<<11,
        Flag_AltColor = 1<<12,
        Flag_Steam = 1<<13,

        TypeMask = 0x000F,
        SubTypeMask = 0x00F0,
        FlagMask = 0xFF00,
        /// <summary>
        /// A tile with either NoDrop or Occupied set rejects a drop.
        /// </summary>
        FlagMask_CanDrop = Flag_NoDrop | Flag_Occupied,

        // The cave has walls but no floor or slope tiles of their own: a flat tile is empty.
        WALLTILE = Wall,
        FLOORTILE = 0,
        SLOPETILE = 0,
    }


    public enum RockColors
    {
        Blue,
        Red,
        Green,
        Purple,
        Yellow,
        Orange,
        Teal,
        Gray,
    }

    /// <summary>
    /// Rock colour indices from 8 on are the special rocks, which are not kicked.
    /// </summary>
    public enum RockType
    {
        Mineral = 8,
    }


    public enum CaveInTexture
    {
        TitleBkg01,
        TitleBkg02,
        TitleBkg03,
        TitleBkg04,

        PlayerRed,
        PlayerBlue,
        PlayerRedAnim,
        PlayerBlueAnim,
        MinerAnim,
        PlayerRedBig,
        PlayerBlueBig,

        /// <summary>
        /// Rock textures are ordered unlike RockColors (Cyan vs Teal, Grey position), so the two
        /// cannot be indexed directly into each other.
        /// </summary>
        Rock_Blue,
        Rock_Cyan,
        Rock_Green,
        Rock_Orange,
        Rock_Purple,
        Rock_Red,
        Rock_Yellow,
        Rock_Grey,

        Rock_Blue_LG,
        Rock_Cyan_LG,
        Rock_Green_LG,
        Rock_Orange_LG,
        Rock_Purple_LG,
        Rock_Red_LG,
        Rock_Yellow_LG,
        Rock_Grey_LG,

        Stone,
        Pit,
        Floor,
        RockThrower,
        ExtraLife,
        Save,
        Bracket,

        Player1,
        Player2,


        Player1Anim,
        Player2Anim,
        Player1Big,
        Player2Big,

    }

}
