/*
 * Names three movement modes for a floating item: Static, Bobbing and Gravity.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using SkinnedModel;

namespace CaveIn
{
    public enum ItemFloatType
    {
        Static,
        Bobbing,
        Gravity,
    }
}
