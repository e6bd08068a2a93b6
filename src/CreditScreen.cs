/*
 * Shows a looping scroll of credit lines over a full-screen background while credits music plays,
 * and returns to the help/options screen when back is pressed. Update spawns one entry per second
 * from consecutive string-table indices, moves every entry up, fades entries near the top and
 * bottom of the safe area, and drops the topmost once it passes Y 0. Render draws the entries
 * centred, plus a back prompt. OnEnterScreen starts the music and OnExitScreen stops and disposes
 * it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
    public class CreditScreen : Screen
    {
        class CreditInfo
        {
            public int iString;
            public float fY;
            public float fA;
            public bool bHeader;
        }

        /// <summary>
        /// Credit lines are read from this string-table index upward until an entry of five
        /// asterisks ends the run.
        /// </summary>
        const int iFirstCreditString = 209;
        /// <summary>
        /// Upward speed per second; with one spawn per second, consecutive entries sit 32 apart.
        /// </summary>
        const float fCreditSpeed = 32;

        const int fMenuStartY = 450;
        const int fMenuSpacing = 40;

        Texture2D m_texCredits = null;
        Cue m_Music = null;

        /// <summary>
        /// Only the first entry, and each entry that follows an empty string, is drawn in the
        /// header style.
        /// </summary>
        bool m_bHeader = true;
        float m_fNextCredit = 0;
        int m_iCurrentCredit = 0;
        bool m_bHitEnd = false;

        List<CreditInfo> m_CreditList = new List<CreditInfo>();

        public CreditScreen(Game game)
            : base(game)
        {
        }

        public override void OnEnterScreen(Screen prevScreen)
        {
            m_texCredits = CaveInTextureSet.LoadTexture("UI\\FrontEnd\\Back2Back");
            
            // Music starts only when no cue is held, so re-entering without an exit does not start
            // a second copy.
            if (m_Music == null)
                m_Music = Sound.Play("Music_Credits");

            base.OnEnterScreen(prevScreen);
        }

        public override void OnExitScreen(Screen nextScreen)
        {
            // The cue is stopped only if it is still playing and not yet disposed, then dropped so
            // the next visit starts a fresh one.
            if (m_Music != null)
            {
                if (m_Music.IsDisposed == false)
                {
                    if (m_Music.IsPlaying == true)
                        Sound.Stop(m_Music);

                    m_Music.Dispose();
                }

                m_Music = null;
            }

            base.OnExitScreen(nextScreen);
        }

        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // overlay testing
            if (overlay != null)
                return base.Update(time, elapsedTime);


            float etime = (float)elapsedTime.TotalSeconds;

            // After the end marker, once the last entry has scrolled off, all counters reset and
            // the credits start again from the first string.
            if (m_bHitEnd == true && m_CreditList.Count == 0)
            {
                m_fNextCredit = 0;
                m_bHitEnd = false;
                m_iCurrentCredit = 0;
                m_bHeader = true;
            }
            else
            {
                for(int iCredit = 0; iCredit < m_CreditList.Count; iCredit++)
                {
                    CreditInfo credit = m_CreditList[iCredit];
                    credit.fY -= etime * fCreditSpeed;

                    // Entries fade within 100 of either safe-area edge. A new entry spawns at the
                    // bottom edge with alpha 0 and reaches 1 after rising 100. Near the top, fY at
                    // SafeArea.Y + 50 gives alpha 0.5.
                    if (credit.fY < SafeArea.Y + 100)
                        credit.fA = System.Math.Min((credit.fY - SafeArea.Y) * 0.01f, 1.0f);
                    else if (credit.fY > SafeArea.Y + SafeArea.Height - 100)
                        credit.fA = 1.0f - System.Math.Max((credit.fY - (SafeArea.Y + SafeArea.Height - 100)) * 0.01f, 0.0f);
                    else
                        credit.fA = 1;
                }

                // Only one entry is removed per update. Entries are appended in spawn order, so
                // the first is always the highest.
                if (m_CreditList.Count > 0 && m_CreditList[0].fY <= 0)
                {
                    m_CreditList.RemoveAt(0);
                }

                m_fNextCredit -= etime;

                if (m_bHitEnd == false && m_fNextCredit <= 0)
                {
                    m_fNextCredit = 1.0f;
                    CreditInfo newCredit = new CreditInfo();

                    newCredit.iString = m_iCurrentCredit + iFirstCreditString;
                    newCredit.fY = SafeArea.Y + SafeArea.Height;
                    newCredit.fA = 0;
                    newCredit.bHeader = m_bHeader;
                    m_bHeader = false;

                    m_iCurrentCredit++;

                    // The end marker itself is never added. Empty strings are added as blank gaps
                    // and make the next entry a header.
                    if (CaveInGame.StringTable[newCredit.iString] == "*****")
                        m_bHitEnd = true;
                    else
                    {
                        if (CaveInGame.StringTable[newCredit.iString] == "")
                            m_bHeader = true;

                        m_CreditList.Add(newCredit);
                    }
                }
            }

            if (MenuBackPressed() == true)
            {
                return new HelpOptionsScreen(GameInstance);
            }


            return base.Update(time, elapsedTime);
        }

        public override void Render()
        {
                    IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));
        GraphicsDevice dev = graphicsDeviceService.GraphicsDevice;

        Font.Begin();

        // First, render background stuff

        // Next, render UI elements
        SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
        dev.RenderState.DepthBufferWriteEnable = false;

        Rectangle dest;
        dest.X = 0;
        dest.Y = 0;
        dest.Width = CaveInGame.FixedDrawingWidth;
        dest.Height = CaveInGame.FixedDrawingHeight;
        dev.Clear(ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1, 0);
        SpriteBatch.Draw(m_texCredits, dest, Color.White);

        // Next, display credits text
        foreach (CreditInfo credit in m_CreditList)
        {
            if (credit.bHeader == true)
                Font.Draw(FontStyle.CaveDefault, 640, (int)credit.fY, CaveInGame.StringTable[credit.iString], new Vector4(1, 1, 1, credit.fA), FontFlags.Center);
            else
               Font.Draw(FontStyle.CaveDefaultGrey32, 640, (int)credit.fY, CaveInGame.StringTable[credit.iString], new Vector4(1, 1, 1, credit.fA), FontFlags.Center);
        }

        // The back prompt is right-aligned 16 in from the safe area's right edge, with the icon
        // glyph drawn 48 to the left of the text.
        int x = SafeArea.X + SafeArea.Width - 16;
        int y = SafeArea.Y + SafeArea.Height - 32;

        Rectangle rect = new Rectangle();
        Font.CalcTextRect(FontStyle.Adventure16, CaveInGame.StringTable[StringTable.MENU_BACK], ref rect);
        x -= rect.Width;

        Font.Draw(FontStyle.Adventure16, x, y, CaveInGame.StringTable[StringTable.MENU_BACK], FontFlags.Left);
        x -= 48;

        Font.Draw(FontStyle.Icons, x, y, "B", FontFlags.Left);

        SpriteBatch.End();

        Font.End();

        base.Render();
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }
    }
}
