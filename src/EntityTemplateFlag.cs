/*
 * Bit flags for entity templates, meant to be combined with bitwise OR.
 */
namespace CaveIn
{
    public enum EntityTemplateFlag
    {
        Solid = 1<<0,
        Singleton = 1<<1,
        PlacementAnywhere = 1<<2,
        IgnoreTile = 1<<3,
        AffectsNeighbors = 1<<4,
        IsNeighbor = 1<<5,
        AllowOutSide = 1<<6,

        User_Param1 = 1<<16,
        User_Param2 = 1<<17,
        User_Param3 = 1<<18,
        User_Param4 = 1<<19,

        /// <summary>
        /// This covers bits 16 to 19: 0x100000 - 0x10000 = 0xF0000, which is exactly User_Param1
        /// through User_Param4.
        /// </summary>
        User_Param_Mask = (1<<20)-(1<<16),
    }


    public enum EntityTemplateFileSection
    {
        Templates,
    }
}
