/*
 * Defines small enums for the game: font styles, text layout flags, gamepad inputs, particle kinds
 * and alignments, and indicator icons.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using SkinnedModel;

namespace CaveIn
{
    public enum FontStyle
    {
        ScoreLarge,
        Adventure8,

        CaveDefaultSm,
        CaveDefault,

        CaveDefaultGrey24,
        CaveDefault24,

        CaveDefaultGrey32,
        CaveDefault64,

        Adventure16,
        Adventure32,

        Icons,
    }


    /// <summary>
    /// These are bit values to combine with |. For example, Center|VCenter|Shadow = 2|8|4096 =
    /// 4106.
    /// </summary>
    public enum FontFlags
    {
        Left = 1<<0,
        Center = 1<<1,
        Right = 1<<2,
        VCenter = 1<<3,

        Shadow = 1<<12,
    }


    public enum GamePadKeys
    {
        Start,
        Back,
        A,
        B,
        X,
        Y,
        Up,
        Down,
        Left,
        Right,
        LeftTrigger,
        RightTrigger,
        /// <summary>
        /// Each thumbstick axis has a Min and a Max entry, one for each direction, so each
        /// direction can be named on its own.
        /// </summary>
        ThumbstickLeftXMin,
        ThumbstickLeftXMax,
        ThumbstickLeftYMin,
        ThumbstickLeftYMax,
        ThumbstickRightXMin,
        ThumbstickRightXMax,
        ThumbstickRightYMin,
        ThumbstickRightYMax,
    }


    public enum ParticleAlignment
    {
        CameraFacingYawPitch,
        CameraFacingYawYAxis,
        CameraFacingYawPitchTargetLocked,
        XZAxis,
    }


    public enum ParticleType
    {
        Smoke,
        Crumble,
        Help,
        Ahhh,
        Stars,
        Beams,
        SWave,
        Ring,
        Ring2,
        RingFace,
        OneUP,
        Nooo,
        BlueGlow,
        BlueShard,
        Fuzz,
    }

    public enum IndicatorType
    {
        Exclamation,
        Sick1,
        Sick2,
        Sick3,
        Light,
    }
}
