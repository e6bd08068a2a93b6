/*
 * Holds one input helper for each of the four player indices and updates them together. The
 * indexer maps PlayerIndex.One to Four onto slots 0 to 3, and Update passes the same game and
 * keyboard state to every helper.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace CaveIn
{
    public class GamePads
    {
        private GamePadHelper[] gamePads = new GamePadHelper[] { new GamePadHelper(PlayerIndex.One), new GamePadHelper(PlayerIndex.Two), new GamePadHelper(PlayerIndex.Three), new GamePadHelper(PlayerIndex.Four) };

        public GamePadHelper this[PlayerIndex player] 
        {
            get { return gamePads[(int)player]; }
        }

        public void Update(Game game, KeyboardState keyState)
        {
            foreach (GamePadHelper pad in gamePads) 
            {
                pad.Update(game, keyState);
            }
        }
    }
}
