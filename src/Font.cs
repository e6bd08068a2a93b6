/*
 * Draws text from bitmap fonts whose glyphs sit in one texture as fixed-size cells, in the order
 * of each font's character list, wrapping into rows at the texture's width. Init creates one
 * shared SpriteBatch, and Begin and End must bracket every Draw or DrawWrap call, because both
 * draw through that batch. Draw places a string using the alignment flags and the size that
 * CalcTextRect reports, then walks it glyph by glyph. DrawWrap breaks text into words and space
 * runs, packs them into lines no wider than a given width, and draws each line through Draw.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn { 
    public static class Font
    {
        const string s_fontstring = " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ";

        /// <summary>
        /// CharacterWidth and CharacterHeight size a glyph cell in the texture, and StartOffset
        /// shifts the first cell along it. CharacterSpacing is the horizontal advance per character
        /// and CharacterVSpacing the advance per line.
        /// </summary>
        struct FontInfo {
            public string Filename;
            public string Characters;
            public int StartOffset;
            public int CharacterSpacing;
            public int CharacterVSpacing;
            public int CharacterWidth;
            public int CharacterHeight;

            public FontInfo(string fileName, string characters, int startOffset, int characterSpacing, int characterVSpacing, int characterWidth, int characterHeight)
            {
                this.Filename = fileName;
                this.Characters = characters;
                this.CharacterHeight = characterHeight;
                this.StartOffset = startOffset;
                this.CharacterSpacing = characterSpacing;
                this.CharacterVSpacing = characterVSpacing;
                this.CharacterWidth = characterWidth;
            }
        };


        /// <summary>
        /// Indexed by the integer value of FontStyle, so the entries must stay in the same order as
        /// that enum. Several entries share a texture or repeat the same values.
        /// </summary>
        static FontInfo[] _fontInfo = 
        {
            //score_large_font
            new FontInfo("fonts\\score_large_font", "0123456789$,ptsx=",                                                                                            0,  20, 37, 18, 35),

            //FontCave16Grey
            new FontInfo("fonts\\FontCave16Grey", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 16, 18, 16, 16),

            //FontCave24
            new FontInfo("fonts\\FontCave24", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 22, 24, 24, 24),

            //FontCave32
            new FontInfo("fonts\\FontCave32", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 30, 32, 32, 32),

            //FontCave24Grey
            new FontInfo("fonts\\FontCave24Grey", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 22, 24, 24, 24),

            //FontCave24_Highlight
            new FontInfo("fonts\\FontCave24", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 22, 24, 24, 24),

            //FontCave32Grey
            new FontInfo("fonts\\FontCave32Grey", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 30, 34, 32, 32),

            //FontCave64
            new FontInfo("fonts\\FontCave64", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 45,  64, 64, 64),

            //FontCave24Grey
            new FontInfo("fonts\\FontCave24Grey", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 22, 24, 24, 24),

            //FontAdventure16
            new FontInfo("fonts\\Adventure32", " !\"#$%&'()*+,-./0123456789:;<=>?@ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyzÀÈÌÒÙÑàèìòùñ¿[\\]^_~ÁÂÄÅáâäåÉÊËéêëÍÎÏíîïÝŸýÿÚÛÜúûüÓÔÖÕóôöõ¡ÇçÆæ", 0, 32, 32, 32, 32),
            //Icons
            new FontInfo("fonts\\Icons", "{}-<>SABYXUDRL+", 0, 32, 32, 32, 32)
        };

        /// <summary>
        /// Shared by every style. It stays null until Init runs with a game, and Dispose sets it
        /// back to null.
        /// </summary>
        static SpriteBatch batch = null;

        static public void Init(Game game)
        {

            if (game != null)
            {
                IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));

                if (batch == null)
                {
                    batch = new SpriteBatch(graphicsDeviceService.GraphicsDevice);
                }
            }
        }

        static public void Dispose()
        {

            if (batch != null)
            {
                batch.Dispose();
                batch = null;
            }

        }

        static public void Begin()
        {
            // BackToFront sorting draws higher layer depths first, which is why shadows use depth
            // 1 and glyphs depth 0.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);
        }

        static public void End()
        {
            batch.End();
        }

        /// <summary>
        /// The short overloads pass zero width and height, so nothing wraps or clips, and the
        /// colourless ones use opaque white.
        /// </summary>
        static public void Draw(FontStyle fontStyle, int x, int y, int number, Vector4 color, FontFlags flags)
        {
            Font.Draw(fontStyle, x, y, 0, 0, number.ToString(), color, flags);
        }

        static public void Draw(FontStyle fontStyle, int x, int y, int number, FontFlags flags)
        {
            Font.Draw(fontStyle, x, y, 0, 0, number.ToString(),new Vector4(1.0f,1.0f,1.0f,1.0f),flags);
        }

        static public void Draw(FontStyle fontStyle, int x, int y, string text, FontFlags flags)
        {
            Font.Draw(fontStyle, x, y, 0, 0, text, new Vector4(1.0f, 1.0f, 1.0f, 1.0f), flags);
        }

        static public void Draw(FontStyle fontStyle, int x, int y, string text, Vector4 color, FontFlags flags)
        {
            Font.Draw(fontStyle, x, y, 0, 0, text, color, flags);
        }

    

        /// <summary>
        /// Anchors the text's alignment at x,y. A positive w starts a new row once the pen has
        /// moved more than w past x, and a positive h stops drawing characters whose row lies more
        /// than h below y. A newline returns to the aligned left edge and moves down one line
        /// spacing.
        /// </summary>
        static public void Draw(FontStyle fontStyle, int x, int y, int w, int h, string text, Vector4 color, FontFlags flags)
        {
            FontInfo info = _fontInfo[(int)fontStyle];

            Rectangle rc = new Rectangle();
            Font.CalcTextRect(fontStyle, text, ref rc);

            // The measured rect starts at 0,0. Left puts its top-left at x,y, Center centres it on
            // x,y, and Right puts its bottom-right corner there. With none of these flags it stays
            // at 0,0.
            if ((flags & FontFlags.Left) != 0)
            {
                rc.Offset(x, y);
            }
            else if ((flags & FontFlags.Center) != 0)
            {
                rc.Offset(x - rc.Width / 2, y - rc.Height / 2);
            }
            else if ((flags & FontFlags.Right) != 0)
            {
                rc.Offset(x - rc.Width, y - rc.Height);
            }

            float tx = rc.X;
            // Only the horizontal result of the alignment is used; rows always start from y.
            float ty = y;

            int stepCount = text.Length;

            for (int i = 0; i < stepCount; i++)
            {
                if (text[i] != ' ' && text[i] != '\n')
                {

                    // A character's position in the font's character list is its cell number in
                    // the texture.
                    int iChar = info.Characters.IndexOf(text[i]);

                    Texture2D fontTex = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + info.Filename);

                    

                    // Cells run left to right and wrap to the next row at the texture's edge. With
                    // 32-pixel cells on a 256-pixel-wide texture, cell 20 starts at 640, which the
                    // loop reduces to x 128 in row 2, so vOffset becomes twice CharacterHeight.
                    int lineOffset = iChar * info.CharacterWidth + info.StartOffset;
                    int vOffset = 0;

                    // Guards the subtraction loop, which would never end for a zero-width texture.
                    if (fontTex.Width > 0 && info.CharacterHeight > 0)
                    {

                        while (lineOffset >= fontTex.Width)
                        {
                            lineOffset -= fontTex.Width;
                            vOffset += info.CharacterHeight;
                        }

                    }


                    if (w > 0)
                    {
                        if (tx - x > w)
                        {
                            tx = x;
                            ty += info.CharacterVSpacing;
                        }
                    }

                    if (h > 0)
                    {
                        if (ty - y > h)
                        {
                            // The continue also skips the advance below, so the pen stays put for
                            // the rest of the clipped characters.
                            continue;
                        }
                    }

                    if ((flags & FontFlags.Shadow) != 0)
                    {
                        // The shadow is drawn two pixels down and to the right in black, on the
                        // back layer beneath the glyph.
                        batch.Draw(fontTex, new Vector2(tx + 2, ty + 2), new Rectangle(lineOffset, vOffset, info.CharacterWidth, info.CharacterHeight), Color.Black, 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 1.0f);
                    }

                    batch.Draw(fontTex, new Vector2(tx, ty), new Rectangle(lineOffset, vOffset, info.CharacterWidth, info.CharacterHeight), new Color(color), 0.0f, Vector2.Zero, 1.0f, SpriteEffects.None, 0.0f);
                }


                // Commas and colons advance three quarters of a cell, as CalcTextRect measures
                // them.
                if ((text[i] == ',') || (text[i] == ':'))
                {
                    tx += info.CharacterSpacing * 3 / 4;
                }
                else if (text[i] == '\n')
                {
                    tx = rc.X;
                    ty += info.CharacterVSpacing;
                }
                else
                {
                    tx += info.CharacterSpacing;
                }
            }
        }


        /// <summary>
        /// Measures text without drawing. Height is one character height plus one line spacing per
        /// newline. Width adds every character's advance across all lines, not just the widest
        /// line. For the FontCave24 entry (spacing 22), "1,2" measures 22 + 16 + 22 = 60, because
        /// the comma takes 22 * 3 / 4 = 16 in integer maths.
        /// </summary>
        static public void CalcTextRect(FontStyle fontStyle, string text, ref Rectangle rcOut)
        {
            FontInfo info = _fontInfo[(int)fontStyle];

            rcOut.X = 0;
            rcOut.Y = 0;
            rcOut.Width = 0;
            rcOut.Height = info.CharacterHeight;

            int stepCount = text.Length;

            for (int i = 0; i < stepCount; i++)
            {
                if (text[i] == '\n')
                {
                    rcOut.Height += info.CharacterVSpacing;
                }
                else if ((text[i] == ',') || (text[i] == ':'))
                {
                    rcOut.Width += info.CharacterSpacing * 3 / 4;
                }
                else
                {
                    rcOut.Width += info.CharacterSpacing;
                }
            }
        }

        /// <summary>
        /// Wraps text to width w and returns the height it used: one line spacing per drawn line,
        /// the last line included. On a non-empty line, a word that would pass w starts a new line,
        /// while space runs never cause a break. Trailing spaces are trimmed before each line is
        /// drawn.
        /// </summary>
        static public int DrawWrap(FontStyle fontStyle, int x, int y, int w, int h, string text, Vector4 color, FontFlags flags)
        {

            FontInfo info = _fontInfo[(int)fontStyle];

            int vy = info.CharacterVSpacing;


            bool hadSpaceBefore = false;

            // split the parts
            string splitPart = "";

            List<string> splitList = new List<string>();

            Rectangle rc = new Rectangle();

            // Each token is a single newline, a run of spaces, or a run of other characters. The
            // character that ends a token is left for the next pass, and a '\0' stops the scan.
            int i = 0;
            while (i < text.Length)
            {

                if (text[i] == '\0')
                {
                    break;
                }

                if (splitPart.Length == 0)
                {
                    splitPart = new string(text[i], 1);

                    if (splitPart[0] == '\n')
                    {
                        splitList.Add(splitPart);
                        splitPart = "";
                        i++;
                    }
                    else
                    {

                        if (text[i] == ' ')
                        {
                            hadSpaceBefore = true;
                        }
                        else
                        {
                            hadSpaceBefore = false;
                        }

                        i++;
                    }
                }
                else
                {
                    // Here hadSpaceBefore says whether the current token is a space run, so any
                    // non-space character ends it, a newline included.
                    if (hadSpaceBefore)
                    {
                        if (text[i] != ' ')
                        {
                            splitList.Add(splitPart);
                            splitPart = "";
                            continue;
                        }
                    }
                    else
                    {
                        if (text[i] == ' ' || text[i] == '\n')
                        {
                            splitList.Add(splitPart);
                            splitPart = "";
                            continue;
                        }
                    }

                    splitPart += new string(text[i], 1);
                    i++;
                }




            }

            if (splitPart.Length > 0)
            {
                splitList.Add(splitPart);
            }

            //ok, now we have that, draw 'em
            int cx = 0;
            int cy = 0;

            String line = "";

            for (int p = 0; p < splitList.Count; p++)
            {
                string part = splitList[p];

                if (part[0] == ' ')
                {
                    hadSpaceBefore = true;
                }
                else
                {
                    hadSpaceBefore = false;
                }

                Font.CalcTextRect(fontStyle, part, ref rc);

                // A newline token always ends the line, even an empty one, so blank lines still
                // take up height.
                if (part[0] == '\n' || (cx != 0 && hadSpaceBefore == false && rc.Width + cx > w))
                {
                    line = line.TrimEnd(new char[] { ' ' });
                    // Each line is drawn vy below the last. The line's width before trimming, cx,
                    // is passed to Draw as its wrap width.
                    Font.Draw(fontStyle, x, y + cy, cx, h, line, color, flags);
                    cx = 0;
                    cy += vy;
                    line = "";
                }

                if (part[0] != '\n')
                {
                    line += part;
                    cx += rc.Width;
                }

            }

            if (cx > 0)
            {
                line = line.TrimEnd(new char[] { ' ' });
                Font.Draw(fontStyle, x, y + cy, cx, h, line, color, flags);
            }

            // Counts the last line even when nothing was left to draw, so empty text still returns
            // one line spacing. For example, "ab\ncd" draws two lines and returns twice
            // CharacterVSpacing.
            cy += vy;

            return cy;
        }



    }
}
