/*
 * Shows a full-window logo for three seconds, then returns a storage screen; select or back skips
 * straight to it. In the final second, the logo's colour fades from white toward black, driven by
 * the same timer Update counts down. While an overlay is present, Update and Render defer to the
 * base class.
 */
#region Using Statements
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

using Microsoft.Xna.Framework.Audio;

#endregion


namespace CaveIn
{
    /// <summary>
    /// Splash screen that shows a logo before moving on to the storage screen.
    /// </summary>
    public class XNAScreen : Screen
    {
        Texture2D m_texBkg;

        /// <summary>
        /// Seconds left before moving on.
        /// </summary>
        float m_fTimer = 3.0f;

        public XNAScreen(Game game) : base(game) { }
        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\QuavaRen_Logo");
                
            base.OnEnterScreen(prevScreen);
        }
        public override void OnExitScreen(Screen nextScreen)
        {
            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // Ignore updates when overlay on top
            if (overlay != null)
                return base.Update(time, elapsedTime);

            if (MenuSelectPressed() || MenuBackPressed())
            {
                // Zeroing the timer drives it to zero or below within this frame, so the switch
                // happens immediately.
                m_fTimer = 0.0f;
            }

            float fElapsedTime = (float)elapsedTime.TotalSeconds;
            m_fTimer -= fElapsedTime;

            // Returning a new screen hands control to it; base.Update is skipped on that frame.
            if (m_fTimer <= 0.0f)
            {
                return new StorageScreen(GameInstance);
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphicsService = GameInstance.Services.GetService(typeof(IGraphicsDeviceService)) as IGraphicsDeviceService;
            GraphicsDevice device = graphicsService.GraphicsDevice;


            base.Render();

            // Ignore updates when overlay on top
            if (overlay != null)
                return;


            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                // Clears to black every frame, so the fading logo darkens toward black.
                device.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

                device.RenderState.DepthBufferWriteEnable = false;
                
                Color color = Color.White;
                if (m_fTimer < 1.0f)
                {
                    // Each colour channel equals the remaining seconds, so with 0.5 s left the
                    // logo draws at half brightness.
                    Vector4 vClr = new Vector4(m_fTimer, m_fTimer, m_fTimer, 1.0f);
                    color = new Color(vClr);
                }

                // The logo is stretched over the whole window.
                SpriteBatch.Draw(m_texBkg, new Rectangle(0, 0, CaveInGame.FixedDrawingWidth, CaveInGame.FixedDrawingHeight), color);

            SpriteBatch.End();
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
    }
}
