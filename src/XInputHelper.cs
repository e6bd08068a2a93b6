/*
 * Holds one static GamePads instance for the whole game. Update passes the game and the keyboard
 * state on to it, and other classes read it through the GamePads property.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
    public static class XInputHelper
    {
        private static GamePads gamePads = new GamePads();

        // Helpers to make input cleaner in other classes/screens
        public static GamePads GamePads { get { return gamePads; } }

        public static void Update(Game game, KeyboardState keyState)
        {
            gamePads.Update(game, keyState);
        }
    }
}
