/*
 * Draws a slowly drifting, zooming greyscale background behind the menu screens and owns the menu
 * music. Each frame Update eases the current pan and zoom toward a random target and picks a new
 * target every few seconds. RenderBackground draws the texture at the current values. When one
 * front-end screen hands over to another, OnEnterScreen copies the pan state and the music cue so
 * motion and track carry on, and OnExitScreen stops the music only when leaving for a screen
 * outside this family.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;

namespace CaveIn
{
public class FrontEndScreen : Screen
{
    protected Texture2D     m_texBkg;

    /// <summary>
    /// Zoom is the side length in pixels of the square the background is drawn into.
    /// </summary>
    protected float         m_fDestZoom = 1280;
    protected float         m_fCurZoom = 1280;
    protected float         m_fTimer;
    protected float         m_fCurX;
    protected float         m_fCurY;
    protected float         m_fDestX;
    protected float         m_fDestY;

    protected Cue           m_Music;

    #region Public Members
    public float            DestZoom
    {
        get { return m_fDestZoom; }
    }
    public float            CurZoom
    {
        get { return m_fCurZoom; }
    }
    public float            Timer
    {
        get { return m_fTimer; }
    }
    public float            CurX
    {
        get { return m_fCurX; }
    }
    public float            CurY
    {
        get { return m_fCurY; }
    }
    public float            DestX
    {
        get { return m_fDestX; }
    }
    public float            DestY
    {
        get { return m_fDestY; }
    }
    public Cue              Music
    {
        get { return m_Music; }
    }
    #endregion
    public FrontEndScreen( Microsoft.Xna.Framework.Game game ) : base( game )
    {
    }
    public override void OnEnterScreen( Screen prevScreen )
    {
        if ( prevScreen is FrontEndScreen )
        {
            FrontEndScreen  s = (FrontEndScreen)prevScreen;
            m_fDestZoom = s.DestZoom;
            m_fCurZoom = s.CurZoom;
            m_fTimer = s.Timer;
            m_fCurX = s.CurX;
            m_fCurY = s.CurY;
            m_fDestX = s.DestX;
            m_fDestY = s.DestY;
            m_Music = s.Music;
        }
        else
        {
            // Arriving from another kind of screen picks a target and jumps straight to it, so the
            // background does not sweep in from the origin.
            SetNextState();
            m_fCurZoom = m_fDestZoom;
            m_fCurX = m_fDestX;
            m_fCurY = m_fDestY;
        }

        // Only starts the track when no live cue was inherited, so the music plays once across the
        // menus; a cue disposed since the front end was left is not live.
        if ( null == m_Music || m_Music.IsDisposed )
        {
            m_Music = Sound.Play( "Music_Opium" );
        }

        m_texBkg = CaveInTextureSet.LoadTexture( "UI\\FrontEnd\\Bkg_CaveIn_Greyscale" );

        base.OnEnterScreen( prevScreen );
    }
    public override void OnExitScreen( Screen nextScreen )
    {
        // Moving between front-end screens keeps the cue alive for the next screen to inherit.
        if ( ! ( nextScreen is FrontEndScreen ) )
        {
            if ( null != m_Music )
            {
                if ( ! m_Music.IsDisposed )
                {
                    if ( m_Music.IsPlaying )
                    {
                        Sound.Stop( m_Music );
                    }
                    m_Music.Dispose();
                }
                m_Music = null;
            }
        }
        base.OnExitScreen( nextScreen );
    }
    internal void SetNextState()
    {
        // Zoom lands between 1280 and 3200 (1280 times 1 to 2.5). The position first centres the
        // square on (640, 360): zoom 2000 gives (-360, -640). It is then shifted by up to ±320
        // horizontally and ±180 vertically.
        m_fDestZoom = 1280f * ( (float)CaveInGame.GameData.Random.NextDouble() * 1.5f + 1f );
        m_fDestX = ( -m_fDestZoom * 0.5f + 640f );
        m_fDestY = ( -m_fDestZoom * 0.5f + 360f );

        m_fDestX += ( 1f - (float)CaveInGame.GameData.Random.NextDouble() * 2f ) * 320f;
        m_fDestY += ( 1f - (float)CaveInGame.GameData.Random.NextDouble() * 2f ) * 180f;
    }
    public override Screen Update( TimeSpan time, TimeSpan elapsedTime )
    {          
        float   fElapsedTimeSeconds = (float)elapsedTime.TotalSeconds;

        m_fTimer -= fElapsedTimeSeconds;
        if ( m_fTimer <= 0f )
        {
            // Targets change every 3 to 6 seconds, while the easing below covers only about 12% of
            // the remaining gap per second, so motion is retargeted long before it settles.
            m_fTimer = 3f + (float)CaveInGame.GameData.Random.NextDouble() * 3f;
            SetNextState();
        }
        // Exponential easing: each frame closes elapsed*0.125 of the gap, about 0.2% per frame at
        // 60 fps.
        m_fCurX += ( m_fDestX - m_fCurX ) * fElapsedTimeSeconds * 0.125f;
        m_fCurY += ( m_fDestY - m_fCurY ) * fElapsedTimeSeconds * 0.125f;
        m_fCurZoom += ( m_fDestZoom - m_fCurZoom ) * fElapsedTimeSeconds * 0.125f;

        if ( null != overlay )
        {
            return base.Update( time, elapsedTime );
        }
        else
        {
            return base.Update( time, elapsedTime );
        }
    }
    public override void Render()
    {
        RenderBackground();
        base.Render();
    }
    protected void RenderBackground()
    {
        IGraphicsDeviceService  graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService( typeof( IGraphicsDeviceService ) );
        GraphicsDevice          d = graphicsDeviceService.GraphicsDevice;
        // Clearing to black keeps any area the square does not cover black.
        d.Clear( ClearOptions.DepthBuffer | ClearOptions.Target, Color.Black, 1f, 0 );

        Rectangle               bkgRect = new Rectangle();
        bkgRect.X = (int)m_fCurX;
        bkgRect.Y = (int)m_fCurY;
        bkgRect.Width = (int)m_fCurZoom;
        bkgRect.Height = (int)m_fCurZoom;

        SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );
        d.RenderState.DepthBufferWriteEnable = false;
        // A grey tint of 100 out of 255 dims the background under the menu.
        SpriteBatch.Draw( m_texBkg, bkgRect, null, new Color( 100, 100, 100 ) );
        SpriteBatch.End();
    }
    public override void OnCreateDevice()
    {
        base.OnCreateDevice();
    }
};
}
