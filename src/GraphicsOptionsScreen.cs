/*
 * Graphics options menu drawn over the drifting front-end background. The constructor pauses the
 * game and copies the saved FPS and shadow settings into local 0/1 values. In Update, left and
 * right flip the highlighted value, and backing out writes both values to the settings, saves them
 * and returns to the game options screen. Render lists each row as label, colon and On/Off, puts
 * two pulsing rock icons around the highlighted row, and adds a back prompt in the safe area's
 * bottom-right corner.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
public class GraphicsOptionsScreen : FrontEndScreen
{
    /// <summary>
    /// Vertical gap in pixels from the title line to the first row and between rows.
    /// </summary>
    const int           k_MenuSpacingY = 70;

    protected Texture2D m_texRock;
    protected Texture2D m_texBkg2;
    protected float     m_fParam;
    /// <summary>
    /// Index of the highlighted row, kept within 0..kMaxChoice.
    /// </summary>
    protected int       m_iChoice;

    protected int       m_iShadows;
    protected int       m_iFPS;

    /// <summary>
    /// Highest selectable row; at 0 only the FPS row is navigable and drawn.
    /// </summary>
    const int           kMaxChoice = 0;

    /// <summary>
    /// Index 0 is the title, 1 the FPS row label, 2 and 3 the On and Off values, and 4 an Apply
    /// string; row i takes its label from entry i + 1.
    /// </summary>
    protected string[]  s_strMenu = new string[]
    {
        CaveInGame.StringTable[(int)StringIndex.Graphics],
        "FPS",      // no need to localize
        CaveInGame.StringTable[(int)StringIndex.On],
        CaveInGame.StringTable[(int)StringIndex.Off],
        CaveInGame.StringTable[(int)StringIndex.Apply]
    };

    public GraphicsOptionsScreen( Microsoft.Xna.Framework.Game game ) : base( game )
    {
        CaveInGame.GameData.Paused = true;
        m_iShadows = CaveInGame.Settings.ShadowsEnabled ? 1 : 0;
        m_iFPS = CaveInGame.Settings.FPSEnabled ? 1 : 0;
    }
    public override void OnEnterScreen( Screen prevScreen )
    {
        m_texBkg2 = CaveInTextureSet.LoadTexture( "UI\\FrontEnd\\Bkg_Miners_Color" );
        m_texRock = CaveInTextureSet.LoadTexture( "UI\\rock_grey" );

        base.OnEnterScreen( prevScreen );
    }
    public override void OnCreateDevice()
    {
        base.OnCreateDevice();
    }
    public override Screen Update( TimeSpan time, TimeSpan elapsedTime )
    {
        // While an overlay is up, input goes entirely to the base screen and the rock animation
        // does not advance.
        if ( null != overlay )
        {
            return base.Update( time, elapsedTime );
        }

        float   fElapsed = (float)elapsedTime.TotalSeconds;

        // Right switches the highlighted option to Off (0) and left to On (1); the sound plays
        // only when the value actually changes.
        if ( MenuRightPressed() )
        {
            switch ( m_iChoice )
            {
            case 0:
                if ( m_iFPS != 0 )
                {
                    PlaySound_SelectChange();
                    m_iFPS = 0;
                }
                break;
            case 1:
                if ( m_iShadows != 0 )
                {
                    PlaySound_SelectChange();
                    m_iShadows = 0;
                }
                break;
            }
        }
        else if ( MenuLeftPressed() )
        {
            switch ( m_iChoice )
            {
            case 0:
                if ( m_iFPS != 1 )
                {
                    PlaySound_SelectChange();
                    m_iFPS = 1;
                }
                break;
            case 1:
                if ( m_iShadows != 1 )
                {
                    PlaySound_SelectChange();
                    m_iShadows = 1;
                }
                break;
            }
        }
        else if ( MenuDownPressed() )
        {
            if ( m_iChoice < kMaxChoice )
            {
                PlaySound_SelectChange();
                // The clamp repeats the bound check, so the index cannot leave 0..kMaxChoice.
                m_iChoice = Math.Min( kMaxChoice, m_iChoice + 1 );
            }
        }
        else if ( MenuUpPressed() ) 
        {
            if ( m_iChoice > 0 )
            {
                PlaySound_SelectChange();
                m_iChoice = Math.Max( 0, m_iChoice - 1 );
            }
        }
        else if ( MenuSelectPressed() )
        {
        }
        else if ( MenuBackPressed() )
        {
            PlaySound_Back();

            // Backing out applies and saves both settings before leaving.
            CaveInGame.Settings.ShadowsEnabled = m_iShadows == 1;
            CaveInGame.Settings.FPSEnabled = m_iFPS == 1;
            ( GameInstance as CaveInGame ).SaveSettings();

            return new GameOptionsScreen( GameInstance );
        }

        // Advances 2π per second and wraps back into 0..2π; Render uses it for the rock pulse.
        m_fParam += MathHelper.TwoPi * fElapsed;
        while ( m_fParam > MathHelper.TwoPi )
        {
            m_fParam -= MathHelper.TwoPi;
        }

        return base.Update( time, elapsedTime );
    }
    public override void Render()
    {
        IGraphicsDeviceService  graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
        GraphicsDevice          d = graphicsDeviceService.GraphicsDevice;

        // The base draws the greyscale background first, and the colour image then covers a
        // 1440x720 rectangle on top of it.
        base.Render();

        d.RenderState.DepthBufferWriteEnable = false;
        d.RenderState.AlphaBlendEnable = false;

        SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );
        Font.Begin();

        int         i;

        Rectangle   fullRect = new Rectangle( 0, 0, 1440, 720 );

        SpriteBatch.Draw( m_texBkg2, fullRect, Color.White );

        Font.Draw( FontStyle.CaveDefault, 640, 200, s_strMenu[0], FontFlags.Center );

        // menu items
        if ( null == overlay )
        {
            Rectangle   strRect;
            int         rockSize, yStart = 0;
            for ( i = 0; i <= kMaxChoice; ++i )
            {
                string  strDisplay = s_strMenu[i + 1];
                strDisplay += " : ";

                switch ( i )
                {
                case 0:
                    strDisplay += ( m_iFPS == 1 ) ? s_strMenu[2] : s_strMenu[3];
                    break;
                case 1:
                    strDisplay += ( m_iShadows == 1 ) ? s_strMenu[2] : s_strMenu[3];
                    break;
                }

                yStart += k_MenuSpacingY;

                Font.Draw( FontStyle.CaveDefaultGrey24, 640, 200 + yStart, strDisplay, FontFlags.Center );

                if ( i == m_iChoice )
                {
                    strRect = new Rectangle();

                    Font.CalcTextRect( FontStyle.CaveDefaultGrey24, strDisplay, ref strRect );

                    // The rock side runs from 28 to 44 pixels as cos swings from -1 to 1, for
                    // example 36 at a quarter cycle.
                    rockSize = (int)( Math.Cos( m_fParam ) * 8 + 36 );

                    Rectangle   rctLeft, rctRight;
                    int         halfSize = rockSize / 2;
                    // Each rock sits 15 pixels outside the centred text's edge and is vertically
                    // centred on the row's middle.
                    rctLeft = new Rectangle( 640 - strRect.Width / 2 - 15 - rockSize, 200 + yStart + strRect.Height / 2 - halfSize, rockSize, rockSize );
                    rctRight = new Rectangle( 640 + strRect.Width / 2 + 15, 200 + yStart + strRect.Height / 2 - halfSize, rockSize, rockSize );

                    SpriteBatch.Draw( m_texRock, rctLeft, Color.White );
                    SpriteBatch.Draw( m_texRock, rctRight, Color.White );
                }
            }
        }

        int     cx, cy;
        // The back prompt is right-aligned 16 pixels in from the safe area's right edge and 32 up
        // from its bottom; the icon glyph goes 48 pixels further left.
        cx = SafeArea.X + SafeArea.Width - 16;
        cy = SafeArea.Y + SafeArea.Height - 32;

        Rectangle   rResult = new Rectangle();

        Font.CalcTextRect( FontStyle.Adventure16, CaveInGame.StringTable[(int)StringIndex.Back], ref rResult );
        cx -= rResult.Width;

        Font.Draw( FontStyle.Adventure16, cx, cy, CaveInGame.StringTable[(int)StringIndex.Back], FontFlags.Left );

        cx -= 48;
        Font.Draw( FontStyle.Icons, cx, cy, "B", FontFlags.Left );

        SpriteBatch.End();
        Font.End();
    }
    /// <summary>
    /// Maps a 0..1 level to a ten-slot bar with one dash per full tenth, so 0.75 gives seven
    /// dashes. Only exactly 1 fills all ten, values above 1 show nine, and values below 0.1 show
    /// none.
    /// </summary>
    internal string GetVolumeString( float f )
    {
        if ( f == 1f )
        {
            return "{----------}";
        }
        else if ( f >= 0.9f )
        {
            return "{--------- }";
        }
        else if ( f >= 0.8f )
        {
            return "{--------  }";
        }
        else if ( f >= 0.7f )
        {
            return "{-------   }";
        }
        else if ( f >= 0.6f )
        {
            return "{------    }";
        }
        else if ( f >= 0.5f )
        {
            return "{-----     }";
        }
        else if ( f >= 0.4f )
        {
            return "{----      }";
        }
        else if ( f >= 0.3f )
        {
            return "{---       }";
        }
        else if ( f >= 0.2f )
        {
            return "{--        }";
        }
        else if ( f >= 0.1f )
        {
            return "{-         }";
        }
        return "{          }";
    }
}
}
