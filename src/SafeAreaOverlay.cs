/*
 * Shades the parts of the viewport outside its title-safe area in half-transparent red, and its
 * high DrawOrder makes it draw after other components. LoadContent makes a 1×1 white texture, and
 * each SpriteBatch.Draw stretches it over a strip rectangle and tints it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace CaveIn
{
    public class SafeAreaOverlay : DrawableGameComponent
    {
        #region Fields
        private SpriteBatch spriteBatch = null;
        private Texture2D dummyTexture = null;
        #endregion

        public SafeAreaOverlay(Game game)
            : base(game)
        {
            this.DrawOrder = 1000;
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            dummyTexture = new Texture2D(GraphicsDevice, 1, 1);
            dummyTexture.SetData(new Color[] { Color.White });
        }

        public override void Draw(GameTime gameTime)
        {
            Viewport viewPort = GraphicsDevice.Viewport;
            Rectangle titleSafeArea = viewPort.TitleSafeArea;

            int right = viewPort.X + viewPort.Width;
            int bottom = viewPort.Y + viewPort.Height;

            // For a 1280×720 viewport at (0,0) with safe area (64,36,1152,648), the side strips
            // are 64 wide and full height. The top and bottom strips span only the 1152-wide safe
            // width and are 36 high, so corners are not covered twice and keep a single layer of
            // tint.
            Rectangle leftArea = new Rectangle(viewPort.X, viewPort.Y, titleSafeArea.X - viewPort.X, viewPort.Height);
            Rectangle rightArea = new Rectangle(titleSafeArea.Right, viewPort.Y, right - titleSafeArea.Right, viewPort.Height);
            Rectangle topArea = new Rectangle(titleSafeArea.Left, viewPort.Y, titleSafeArea.Width, titleSafeArea.Top - viewPort.Y);
            Rectangle bottomArea = new Rectangle(titleSafeArea.Left, titleSafeArea.Bottom, titleSafeArea.Width, bottom - titleSafeArea.Bottom);

            Color color = new Color(Color.Red, 0.5f);

            spriteBatch.Begin();
            spriteBatch.Draw(dummyTexture, leftArea, color);
            spriteBatch.Draw(dummyTexture, rightArea, color);
            spriteBatch.Draw(dummyTexture, topArea, color);
            spriteBatch.Draw(dummyTexture, bottomArea, color);
            spriteBatch.End();
        }
    }
}
