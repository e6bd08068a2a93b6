/*
 * Lists the kinds of entity and the kinds of rendering. The template loader maps type names onto
 * EntityType. Members take sequential values in declaration order, so inserting one renumbers
 * every member after it.
 */
namespace CaveIn
{
    public enum EntityType
    {
        Unknown,

        Miner,
        Rock,
        Save,
        ExtraLife,
        RockThrower,
        Dynamite,       //planted dynamite on the ground
        Collapse,       //collapse tile
        Cart,           //minecart
        Light,

        LightRay,
        PitTile,
        Diamond,
        CameraMan,
        Steam,
        GasCloud,
        Beaker,
        DynamiteStick,
        SpeedUp,
        Clock,

        RockBlast,


        Trigger_ExitLevel,
        Trigger_Camera,
        Trigger_CameraShake,
        Trigger_Collapse,
        Trigger_Text,
        Trigger_PlayerSelect,
        Trigger_CaveIn,
        Trigger_Survival,
        Trigger_Battle,
        Trigger_BlackOut,
        Trigger_Pusher,
        Trigger_SpawnRock,
        Trigger_Kicker,
        Trigger_RockThrowerUse,
        Trigger_Kill,
        Trigger_Explosion,
        Trigger_Danger,
        Trigger_KickMe,
        Trigger_PushMe,
        Trigger_UseMe,
        Trigger_Crumbler,
        /// <summary>
        /// Tile comes after the triggers, so it is not part of the Trigger_ run.
        /// </summary>
        Tile,
    }

    public enum RenderTypes
    {
        Unknown,
        Player1,
        Player2,
        Miner,
        Rock,
        Save,
        RockThrower,
        Collapse,       //collapse tile
        Cart,           //minecart
        Helmet,
        DynamitePlace,
        Dynamite,
        LightRay1,
        LightRay2,
        CaveExit,
        PitTile,
        Diamond,

        Shadow,
        LocationX,      //x mark the spot
        LocationDrop,      //x mark the spot

        Beaker,
        ShoePlus,
        Clock,
        DynamiteStick,
        DynamiteStickFlash,

        RockPush,

        /// <summary>
        /// Max_Types equals the number of built-in render types, and UserType0 shares its value.
        /// Adding a built-in type before it moves all the user slots up by one.
        /// </summary>
        Max_Types,            //keep this last
        UserType0 = Max_Types,
        UserType1,
        UserType2,
        UserType3,
        UserType4,
        UserType5,
    }
}
