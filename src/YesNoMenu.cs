/*
 * Overlay that asks a question with two choices and attaches itself to a parent screen when
 * constructed. Up and down move between the choices. Select or start reports an EventYesNo with
 * true for the first choice, back reports false, and either one detaches the overlay from the
 * parent. The current choice is marked by two rock sprites whose size pulses once a second.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class YesNoMenu : Screen
    {
        const int kMenuSpacing = 50;
        Screen m_Parent;
        Texture2D m_texBkg;
        Texture2D m_texRock;
        float m_fParam = 0.0f;
        string m_question;
        string[] m_choice = new string[2];
        /// <summary>
        /// Index 0 is the first choice, reported as true, and 1 is the second; starting at 1 means
        /// an immediate select reports false.
        /// </summary>
        int m_iChoice = 1;
        string m_strEventName;

        public YesNoMenu(Game game, Screen parent, string q, string y, string n, string strResultEvent) : base(game)
        {
            m_Parent = parent;
            // SetOverlay immediately calls OnEnterScreen, so the textures load here, before the
            // question text is stored.
            m_Parent.SetOverlay(this);

            m_question = q;
            m_choice[0] = y;
            m_choice[1] = n;
            m_strEventName = strResultEvent;
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texBkg = CaveInTextureSet.LoadTexture("UI\\black");
            m_texRock = CaveInTextureSet.LoadTexture("UI\\rock_grey");

            base.OnEnterScreen(prevScreen);
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            float delta = (float)elapsedTime.TotalSeconds;

            // Vertical moves and confirmation are ignored on any frame where left or right
            // registers; the check also consumes a stick push on the X axis.
            if (!(MenuRightPressed() || MenuLeftPressed()))
            {
                if (MenuDownPressed())
                {
                    // Clamped to 0..1, so down on the second choice and up on the first do
                    // nothing.
                    m_iChoice = Math.Min(1, m_iChoice + 1);
                }
                else if (MenuUpPressed())
                {
                    m_iChoice = Math.Max(0, m_iChoice - 1);
                }
                else if (MenuSelectPressed() || MenuStartPressed())
                {
                    EventYesNo e = new EventYesNo(m_strEventName, m_iChoice == 0);
                    CaveInGame.GameData.Event(e);
                    m_Parent.SetOverlay(null);
                }
                else if (MenuBackPressed())
                {
                    EventYesNo e = new EventYesNo(m_strEventName, false);
                    CaveInGame.GameData.Event(e);
                    m_Parent.SetOverlay(null);
                }
            }
            
            // Advances a full 2π each second, so 0.5 s adds π; the loop wraps it back into 0..2π
            // so it never grows unbounded.
            m_fParam += (float)(Math.PI * 2.0 * delta);

            while (m_fParam > (float)(Math.PI * 2.0))
            {
                m_fParam -= (float)(Math.PI * 2.0);
            }

            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
            IGraphicsDeviceService graphics = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
            GraphicsDevice device = graphics.GraphicsDevice;

            device.RenderState.DepthBufferWriteEnable = false;
            device.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            Font.Begin();

            int y = SafeArea.Y + 200;

            // The wrapped question's returned height is added to y so the choices start below it.
            y += Font.DrawWrap(FontStyle.CaveDefault, 640, y, SafeArea.Width, 400, m_question, Vector4.One, FontFlags.Center);
            y += 8;

            Font.Draw(FontStyle.CaveDefaultGrey24, 640, y + kMenuSpacing, m_choice[0], FontFlags.Center);
            Font.Draw(FontStyle.CaveDefaultGrey24, 640, y + 100, m_choice[1], FontFlags.Center);

            // Calc selection bounds
            Rectangle r = new Rectangle();
            Font.CalcTextRect(FontStyle.CaveDefaultGrey24, m_choice[m_iChoice], ref r);
            // The size oscillates between 28 and 44 pixels: cos 1 gives 44 and cos -1 gives 28.
            int rockSize = (int)(Math.Cos(m_fParam) * 8.0 + 36.0);
            int rockHalf = rockSize / 2;

            // The rocks sit 15 pixels either side of the selected text centred at x 640. The row
            // is y plus 50 for choice 0 or y plus 100 for choice 1, matching where the choices are
            // drawn, shifted so the rock's centre lines up with half the text height.
            Rectangle rRock1 = new Rectangle(640 - r.Width/2 - 15 - rockSize, y + kMenuSpacing * (m_iChoice + 1) + r.Height/2 - rockHalf, rockSize, rockSize);
            Rectangle rRock2 = new Rectangle(640 + r.Width / 2 + 15, y + kMenuSpacing * (m_iChoice + 1) + r.Height/2 - rockHalf, rockSize, rockSize);

            SpriteBatch.Draw(m_texRock, rRock1, Color.White);
            SpriteBatch.Draw(m_texRock, rRock2, Color.White);

            SpriteBatch.End();

            Font.End();

            base.Render();
        }
    }
}
