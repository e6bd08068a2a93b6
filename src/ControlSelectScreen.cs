/*
 * Lets two players rebind nine game controls each to keyboard keys, then writes the result into
 * the game's settings. OnEnterScreen loads two textures and fills a working table (m_PadSet) with
 * the current key for each control of players one and two, read from XInputHelper. Update moves a
 * cursor over that table and, on select, enters a capture mode that stores the next pressed key
 * through SetKey. Back copies the table into CaveInGame.Settings with StoreSettings, saves,
 * reinitialises both pads and returns GameOptionsScreen, while Function1 loads the defaults.
 * OnEnterScreen must run before Update or Render, since m_PadSet.m_Cntrl stays null until it does.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace CaveIn
{
    public class ControlSelectScreen : FrontEndScreen
    {
        /// <summary>
        /// The rock texture marks the selected cell and the controller texture is the picture drawn
        /// beside the table; both are loaded in OnEnterScreen.
        /// </summary>
        Texture2D m_texRock;
        Texture2D m_texCtrl;

        /// <summary>
        /// Phase in radians that Update advances by one full turn per second and wraps back into
        /// range; Render reads it when sizing the rock.
        /// </summary>
        float m_fParam;

        /// <summary>
        /// Cursor position: m_iChoice is the row (0 to kMaxChoice-1) indexing m_Keys and
        /// s_strCntrl, and m_iPad is the column (0 to kMaxPad-1) indexing m_Cntrl.
        /// </summary>
        int m_iChoice;
        int m_iPad;

        /// <summary>
        /// While set, Update captures a key for the selected cell instead of navigating. It is
        /// cleared as soon as any key is seen.
        /// </summary>
        bool m_bWaitForPressed;
        /// <summary>
        /// Sub-state of capture: the capture does not start until player one's A button is no
        /// longer held.
        /// </summary>
        bool m_bWaitForAReleased;
        /// <summary>
        /// Set right after a capture, and cleared on the first frame with none of the tested menu
        /// inputs pressed. Until then select, back and Function1 are ignored, though cursor moves
        /// still work.
        /// </summary>
        bool m_bWaitForButtonsReleased;

        /// <summary>
        /// Localised strings. Render draws index 0 as the title and indexes 1 and 2 as the headings
        /// of the two pad columns.
        /// </summary>
        string[] s_strMenu =
            {
                CaveInGame.StringTable[(int)StringTableIndex.INGAMEMENU_CONTROLS],
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_PLAYER1],
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_PLAYER2],
                CaveInGame.StringTable[(int)StringTableIndex.FILE_CANCEL],
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_BACK],
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_DEFAULTS],
                CaveInGame.StringTable[(int)StringTableIndex.INGAMEMENU_KICK],
                CaveInGame.StringTable[(int)StringTableIndex.FILE_OK],
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_START],
            };

        /// <summary>
        /// One label per control row, drawn with the Icons font. The order matches the m_Keys
        /// indices that OnEnterScreen fills: Up, Down, Right, Left, A, B, Y, X, Start.
        /// </summary>
        static string[] s_strCntrl =
            {
                "U",
                "D",  
                "R",
                "L",
                "A",
                "B",
                "Y",
                "X",
                "S",
            };

        /// <summary>
        /// kMaxChoice sizes every m_Keys array and bounds the row loops. kMaxPad bounds the column
        /// loops and must not exceed the length of 2 that OnEnterScreen gives m_Cntrl.
        /// </summary>
        int kMaxChoice = 9;
        int kMaxPad = 2;

        /// <summary>
        /// The keys of one pad, indexed by control row.
        /// </summary>
        public class ControlSet
        {
            public Keys[] m_Keys;
        }

        /// <summary>
        /// One ControlSet per pad: index 0 is player one and index 1 is player two.
        /// </summary>
        public class PadSet
        {
            public ControlSet[] m_Cntrl;
        }

        /// <summary>
        /// Working copy edited on this screen. It reaches CaveInGame.Settings only through
        /// StoreSettings, which runs when leaving with back.
        /// </summary>
        PadSet m_PadSet = new PadSet();

        public ControlSelectScreen( Game game ) : base( game )
        {
            // Pauses the game for as long as this screen is in use.
            CaveInGame.GameData.Paused = true;
        }

        public override void OnCreateDevice()
        {
            base.OnCreateDevice();
        }

        /// <summary>
        /// Loads the textures and rebuilds m_PadSet from the live pad mappings each time the screen
        /// is entered, so edits start from the current bindings.
        /// </summary>
        public override void OnEnterScreen( Screen prevScreen )
        {
            m_texRock = CaveInTextureSet.LoadTexture( "UI\\rock_grey" );
            m_texCtrl = CaveInTextureSet.LoadTexture( "UI\\Controller\\con_front_ortho" );

            // Allocates two pads with kMaxChoice keys each. The row order below has to match
            // s_strCntrl and the indexes StoreSettings reads.
            m_PadSet.m_Cntrl = new ControlSet[2];
            m_PadSet.m_Cntrl[0] = new ControlSet();
            m_PadSet.m_Cntrl[0].m_Keys = new Keys[kMaxChoice]; 
            m_PadSet.m_Cntrl[1] = new ControlSet();
            m_PadSet.m_Cntrl[1].m_Keys = new Keys[kMaxChoice];


            // Row 0 to 8 of player one, taken from its gamepad in the order Up, Down, Right, Left,
            // A, B, Y, X, Start.
            m_PadSet.m_Cntrl[0].m_Keys[0] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.Up );
            m_PadSet.m_Cntrl[0].m_Keys[1] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.Down );
            m_PadSet.m_Cntrl[0].m_Keys[2] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.Right );
            m_PadSet.m_Cntrl[0].m_Keys[3] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.Left );
            m_PadSet.m_Cntrl[0].m_Keys[4] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.A );
            m_PadSet.m_Cntrl[0].m_Keys[5] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.B );
            m_PadSet.m_Cntrl[0].m_Keys[6] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.Y );
            m_PadSet.m_Cntrl[0].m_Keys[7] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.X );
            m_PadSet.m_Cntrl[0].m_Keys[8] = XInputHelper.GamePads[PlayerIndex.One].GetKey( GamePadKeys.Start );

            // The same nine rows for player two.
            m_PadSet.m_Cntrl[1].m_Keys[0] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.Up );
            m_PadSet.m_Cntrl[1].m_Keys[1] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.Down );
            m_PadSet.m_Cntrl[1].m_Keys[2] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.Right );
            m_PadSet.m_Cntrl[1].m_Keys[3] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.Left );
            m_PadSet.m_Cntrl[1].m_Keys[4] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.A );
            m_PadSet.m_Cntrl[1].m_Keys[5] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.B );
            m_PadSet.m_Cntrl[1].m_Keys[6] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.Y );
            m_PadSet.m_Cntrl[1].m_Keys[7] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.X );
            m_PadSet.m_Cntrl[1].m_Keys[8] = XInputHelper.GamePads[PlayerIndex.Two].GetKey( GamePadKeys.Start );

            base.OnEnterScreen( prevScreen );
        }

        /// <summary>
        /// Runs one frame of input. The first matching branch of the chain wins, and any cursor
        /// change is committed at the end, together with a sound.
        /// </summary>
        public override Screen Update( TimeSpan time, TimeSpan elapsedTime )
        {
            // Do update from screen base
            if ( overlay != null )
                return base.Update( time, elapsedTime );
            
            float timeDelta = (float)elapsedTime.TotalSeconds;

            // Works on copies, so the comparison after the chain can tell whether the cursor
            // moved.
            int iPad = m_iPad;
            int iChoice = m_iChoice;

            if ( m_bWaitForPressed )
            {
                if ( m_bWaitForAReleased )
                {
                    // Only player one's A is checked here, whichever pad's cell is being edited.
                    if ( !XInputHelper.GamePads[PlayerIndex.One].AHeld )
                    {
                        m_bWaitForAReleased = false;
                    }
                    return base.Update( time, elapsedTime );
                }
                else
                {

                    // Either pad may supply the new key.
                    Keys[] pressedKeys1 = XInputHelper.GamePads[PlayerIndex.One].GetPressedKeys();
                    Keys[] pressedKeys2 = XInputHelper.GamePads[PlayerIndex.Two].GetPressedKeys();

                    int nPressedKeys1 = pressedKeys1.Length;
                    int nPressedKeys2 = pressedKeys2.Length;

	                // Nothing is pressed yet, so capture stays armed and the next frame checks
	                // again.
	                if ( nPressedKeys1 == 0 && nPressedKeys2 == 0 )
	                {
	                    return base.Update( time, elapsedTime );
	                }

	                m_bWaitForPressed = false;

	                // Player one's first pressed key takes precedence. If both pads press at once,
	                // pad one's key is used.
	                Keys k = Keys.None;
	                if ( nPressedKeys1 > 0 )
	                {
		                k = pressedKeys1[0];
	                }
	                else if ( nPressedKeys2 > 0 )
	                {
		                k = pressedKeys2[0];
	                }
	                SetKey( k );
	                // Blocks select, back and Function1 until the keys are let go, so the captured
	                // press can't also trigger a menu action.
	                m_bWaitForButtonsReleased = true; 
	                return base.Update( time, elapsedTime );
                }
            }
            else if ( MenuRightPressed() )
	        {
		        iPad = Math.Min( kMaxPad - 1, iPad + 1 );
	        }
            else if ( MenuLeftPressed() )
	        {
		        iPad = Math.Max( 0, iPad - 1 );
	        }
            else if ( MenuDownPressed() )
	        {
		        // Rows clamp to 0..8. Pressing down on row 8 gives Math.Min(8, 9), which is 8.
		        iChoice = Math.Min( kMaxChoice - 1, iChoice + 1 );
	        }
            else if ( MenuUpPressed() )
	        {
		        iChoice = Math.Max( 0, iChoice - 1 );
	        }
            else if ( MenuSelectPressed() )
	        {
		        if ( !m_bWaitForButtonsReleased )
		        {
			        // Arms capture. The A release wait comes first, so the select press itself is
			        // not taken as the new key.
			        m_bWaitForPressed = true;
			        m_bWaitForAReleased = true;
		        }
	        }
            else if ( MenuBackPressed() )
	        {
		        if ( !m_bWaitForButtonsReleased )
		        {
			        // The order matters: StoreSettings fills CaveInGame.Settings before
			        // SaveSettings persists it, and both pads are reinitialised after the save.
			        PlaySound_Back();
			        StoreSettings();

                    ((CaveInGame)GameInstance).SaveSettings();
                    XInputHelper.GamePads[PlayerIndex.One].Init( PlayerIndex.One );
                    XInputHelper.GamePads[PlayerIndex.Two].Init( PlayerIndex.Two );
                    return new GameOptionsScreen( GameInstance );
		        }
	        }
            else if ( MenuFunction1Pressed() )
	        {
		        if ( !m_bWaitForButtonsReleased )
		        {
			        // Only the working table changes. Nothing reaches the settings until back is
			        // pressed.
			        DefaultSettings();
		        }
	        }
	        else
	        {
		        // No tested input is pressed this frame, so the post-capture block is lifted.
		        m_bWaitForButtonsReleased = false;
	        }

	        // The sound plays only on a real move. Pushing against an edge clamps back to the same
	        // cell and stays silent.
	        if ( iChoice != m_iChoice ||
	             iPad != m_iPad )
	        {
		        m_iChoice = iChoice;
		        m_iPad = iPad;
		        PlaySound_SelectChange();
	        }

            // Increment rock wiggle parameters.
            m_fParam += (float)(Math.PI*2.0)*timeDelta;
            while ( m_fParam > (float)(Math.PI*2.0) )
            {
                m_fParam -= (float)(Math.PI*2.0);
            }

            return base.Update( time, elapsedTime );
        }

        /// <summary>
        /// Draws the controller picture, the title, the two-column key table with the cursor rock,
        /// and a button legend at the bottom right.
        /// </summary>
        public override void Render()
        {
            IGraphicsDeviceService graphicsDeviceService = (IGraphicsDeviceService)GameInstance.Services.GetService( typeof(IGraphicsDeviceService) );
            GraphicsDevice gfx = graphicsDeviceService.GraphicsDevice;

            base.Render();

            // Depth writes and alpha blending are turned off on the device before the sprite batch
            // begins.
            gfx.RenderState.DepthBufferWriteEnable = false;
            gfx.RenderState.AlphaBlendEnable = false;

            SpriteBatch.Begin( SpriteBlendMode.AlphaBlend );
            Font.Begin();

            Rectangle rectImage = new Rectangle();
            // The 400×400 controller image ends exactly at the horizontal centre of the fixed
            // drawing width, with its top at y 160.
            rectImage.X = CaveInGame.FixedDrawingWidth/2-400;
            rectImage.Y = 160;
            rectImage.Width = 400;
            rectImage.Height = 400;
            SpriteBatch.Draw( m_texCtrl, rectImage, Color.White );

            Font.Draw( 
                FontStyle.CaveDefault,
                CaveInGame.FixedDrawingWidth/2,
                100,
                s_strMenu[0],
                FontFlags.Center );

            // The table and cursor are hidden while an overlay is shown. The title and legend are
            // still drawn.
            if ( overlay == null )
            {
                for ( int ipad=0; ipad<kMaxPad; ipad++ )
                {
                    // Each pad column starts half the drawing width times the pad index plus 200,
                    // so with width W the headings sit at x 200 and W/2 + 200.
                    Font.Draw( 
                        FontStyle.CaveDefaultGrey24,
                        (CaveInGame.FixedDrawingWidth/2)*ipad+200,
                        160,
                        s_strMenu[ipad+1],
                        FontFlags.Left );
                    // Row y is 160 + 40 * (row + 1), so row 0 is at 200 and row 8 at 520, one step
                    // below the heading at 160.
                    for ( int iControl=0; iControl<kMaxChoice; iControl++ )
                    {
                        Font.Draw( 
                            FontStyle.Icons,
                            (CaveInGame.FixedDrawingWidth/2)*ipad+250,
                            160 + 40 * (iControl+1),
                            s_strCntrl[iControl],
                            FontFlags.Left );

                        // During capture the selected cell shows a placeholder in the small font
                        // instead of its current key.
                        if ( m_bWaitForPressed )
                        {
                            if ( ipad == m_iPad && iControl == m_iChoice )
                            {
                                Font.Draw( 
                                    FontStyle.CaveDefaultSm,
                                    (CaveInGame.FixedDrawingWidth / 2) * ipad + 300,
                                    160 + 40 * (iControl + 1),
                                    "????", FontFlags.Left );
                            }
                            else
                            {
                                Font.Draw( 
                                    FontStyle.CaveDefaultGrey24,
                                    (CaveInGame.FixedDrawingWidth/2)*ipad+300,
                                    160 + 40 * (iControl+1),
                                    GetKeyString( m_PadSet.m_Cntrl[ipad].m_Keys[iControl] ),
                                    FontFlags.Left );
                            }
                        }
                        else
                        {
                            Font.Draw( 
                                FontStyle.CaveDefaultGrey24,
                                (CaveInGame.FixedDrawingWidth/2)*ipad+300,
                                160 + 40 * (iControl+1),
                                GetKeyString( m_PadSet.m_Cntrl[ipad].m_Keys[iControl] ),
                                FontFlags.Left );
                        }
                        // The rock is drawn at the label's x plus 200 position of the selected
                        // row, as a square sprite over the start of that row.
                        if ( ipad == m_iPad && iControl == m_iChoice )
                        {
                            int iRockSize = (int)(Math.Cos(m_fParam)*8.0+36.0);
                            iRockSize = 36;
                            Rectangle rect = new Rectangle(
                                (CaveInGame.FixedDrawingWidth/2)*ipad+200,
                                160+40*(iControl+1),
                                iRockSize,
                                iRockSize );
                            SpriteBatch.Draw( m_texRock, rect, Color.White );
                        }
                    }
                }
            }

            // The legend is laid out right to left: x starts 64 pixels from the right edge, each
            // text's measured width is subtracted, and a 48-pixel step is left for each icon.
            int x = CaveInGame.FixedDrawingWidth-64;

            Rectangle rectBounds = new Rectangle();
            // Fills rectBounds with the rendered size of the back text. Only its Width is used to
            // shift x.
            Font.CalcTextRect( 
                FontStyle.Adventure16, 
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_BACK],
                ref rectBounds );
            x -= rectBounds.Width;
            // The text is drawn 8 pixels lower than the icons on the same baseline row.
            Font.Draw( 
                FontStyle.Adventure16,
                x,
                CaveInGame.FixedDrawingHeight-64+8,
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_BACK],
                FontFlags.Left );
            x -= 48;
            Font.Draw( 
                FontStyle.Icons,
                x, 
                CaveInGame.FixedDrawingHeight-64,
                "B",
                FontFlags.Left );
            x -= 48;
	        // rectBounds is reused and measured again for the defaults text before x is shifted
	        // left by its width.
	        Font.CalcTextRect( 
                FontStyle.Adventure16,
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_DEFAULTS],
                ref rectBounds );
            x -= rectBounds.Width;
            Font.Draw( 
                FontStyle.Adventure16,
                x,
                CaveInGame.FixedDrawingHeight-64+8,
                CaveInGame.StringTable[(int)StringTableIndex.CONTROL_DEFAULTS],
                FontFlags.Left );
            x -= 48;
            Font.Draw( 
                FontStyle.Icons,
                x,
                CaveInGame.FixedDrawingHeight-64,
                "X",
                FontFlags.Left );

            // Closes the sprite batch and the font batch opened at the start of Render.
            SpriteBatch.End();
            Font.End();
        }

        /// <summary>
        /// Writes key k into the selected cell without leaving any other cell, on either pad, bound
        /// to k. Each cell already holding k swaps values with the selected cell, so it takes the
        /// selected cell's old key. Example: pad 0 row 0 is W, row 1 is S, and the cursor is on row
        /// 0 with k = S. Row 1 matches, so row 0 becomes S and row 1 becomes W. If the selected
        /// cell already holds k, it swaps with itself and nothing changes.
        /// </summary>
        internal void SetKey( Keys k )
        {
            for ( int ipad=0; ipad<kMaxPad; ipad++ )
            {
                for ( int iControl=0; iControl<kMaxChoice; iControl++ )
                {
                    // if there is any button currently assigned to new assigned button, 
                    //   assign the new assigned to old prevous setting.
                    if ( k == m_PadSet.m_Cntrl[ipad].m_Keys[iControl] )
                    {
                        Keys temp = m_PadSet.m_Cntrl[m_iPad].m_Keys[m_iChoice];
                        m_PadSet.m_Cntrl[m_iPad].m_Keys[m_iChoice] = m_PadSet.m_Cntrl[ipad].m_Keys[iControl];
                        m_PadSet.m_Cntrl[ipad].m_Keys[iControl] = temp;
                    }
                }
            }

            // Assign the new button to selected control index.
            m_PadSet.m_Cntrl[m_iPad].m_Keys[m_iChoice] = k;
        }

        /// <summary>
        /// Copies the working table into the settings. Each direction row feeds two settings: row 0
        /// (Up) sets Up and ThumbstickLeftYmax, row 1 (Down) sets Down and Ymin, row 3 (Left) sets
        /// Left and Xmin, and row 2 (Right) sets Right and Xmax. Rows 4 to 8 map to A, B, Y, X and
        /// Start.
        /// </summary>
        internal void StoreSettings()
        {
            CaveInGame.Settings.Player1ThumbstickLeftYmin  = m_PadSet.m_Cntrl[0].m_Keys[1];
		    CaveInGame.Settings.Player1ThumbstickLeftYmax  = m_PadSet.m_Cntrl[0].m_Keys[0];
		    CaveInGame.Settings.Player1ThumbstickLeftXmin  = m_PadSet.m_Cntrl[0].m_Keys[3];
		    CaveInGame.Settings.Player1ThumbstickLeftXmax  = m_PadSet.m_Cntrl[0].m_Keys[2];

		    CaveInGame.Settings.Player1Left			= m_PadSet.m_Cntrl[0].m_Keys[3];
		    CaveInGame.Settings.Player1Right			= m_PadSet.m_Cntrl[0].m_Keys[2];
		    CaveInGame.Settings.Player1Down			= m_PadSet.m_Cntrl[0].m_Keys[1];
		    CaveInGame.Settings.Player1Up			= m_PadSet.m_Cntrl[0].m_Keys[0];
		    CaveInGame.Settings.Player1A			= m_PadSet.m_Cntrl[0].m_Keys[4];
		    CaveInGame.Settings.Player1B			= m_PadSet.m_Cntrl[0].m_Keys[5];
		    CaveInGame.Settings.Player1Y			= m_PadSet.m_Cntrl[0].m_Keys[6];
		    CaveInGame.Settings.Player1X			= m_PadSet.m_Cntrl[0].m_Keys[7];
		    CaveInGame.Settings.Player1Start			= m_PadSet.m_Cntrl[0].m_Keys[8];

		    // Player two uses the same row-to-setting mapping as player one, read from m_Cntrl[1].
		    CaveInGame.Settings.Player2ThumbstickLeftYmin		= m_PadSet.m_Cntrl[1].m_Keys[1];
		    CaveInGame.Settings.Player2ThumbstickLeftYmax		= m_PadSet.m_Cntrl[1].m_Keys[0];
		    CaveInGame.Settings.Player2ThumbstickLeftXmin		= m_PadSet.m_Cntrl[1].m_Keys[3];
		    CaveInGame.Settings.Player2ThumbstickLeftXmax		= m_PadSet.m_Cntrl[1].m_Keys[2];

		    CaveInGame.Settings.Player2Left			= m_PadSet.m_Cntrl[1].m_Keys[3];
		    CaveInGame.Settings.Player2Right			= m_PadSet.m_Cntrl[1].m_Keys[2];
		    CaveInGame.Settings.Player2Down			= m_PadSet.m_Cntrl[1].m_Keys[1];
		    CaveInGame.Settings.Player2Up			= m_PadSet.m_Cntrl[1].m_Keys[0];
		    CaveInGame.Settings.Player2A			= m_PadSet.m_Cntrl[1].m_Keys[4];
		    CaveInGame.Settings.Player2B			= m_PadSet.m_Cntrl[1].m_Keys[5];
		    CaveInGame.Settings.Player2Y			= m_PadSet.m_Cntrl[1].m_Keys[6];
		    CaveInGame.Settings.Player2X			= m_PadSet.m_Cntrl[1].m_Keys[7];
		    CaveInGame.Settings.Player2Start			= m_PadSet.m_Cntrl[1].m_Keys[8];
        }


        /// <summary>
        /// Resets only the working table to fixed keys: W, S, D, A and letters on the left side for
        /// pad 0, and the arrow keys with Home, End, PageDown, PageUp and RightControl for pad 1.
        /// Both follow the same row order as OnEnterScreen.
        /// </summary>
        internal void DefaultSettings()
        {
            m_PadSet.m_Cntrl[0].m_Keys[0] = Keys.W;
            m_PadSet.m_Cntrl[0].m_Keys[1] = Keys.S;
            m_PadSet.m_Cntrl[0].m_Keys[2] = Keys.D;
            m_PadSet.m_Cntrl[0].m_Keys[3] = Keys.A;
            m_PadSet.m_Cntrl[0].m_Keys[4] = Keys.V;
            m_PadSet.m_Cntrl[0].m_Keys[5] = Keys.G;
            m_PadSet.m_Cntrl[0].m_Keys[6] = Keys.T;
            m_PadSet.m_Cntrl[0].m_Keys[7] = Keys.F;
            m_PadSet.m_Cntrl[0].m_Keys[8] = Keys.LeftControl;

            m_PadSet.m_Cntrl[1].m_Keys[0] = Keys.Up;
            m_PadSet.m_Cntrl[1].m_Keys[1] = Keys.Down;
            m_PadSet.m_Cntrl[1].m_Keys[2] = Keys.Right;
            m_PadSet.m_Cntrl[1].m_Keys[3] = Keys.Left;
            m_PadSet.m_Cntrl[1].m_Keys[4] = Keys.Home;
            m_PadSet.m_Cntrl[1].m_Keys[5] = Keys.End;
            m_PadSet.m_Cntrl[1].m_Keys[6] = Keys.PageDown;
            m_PadSet.m_Cntrl[1].m_Keys[7] = Keys.PageUp;
            m_PadSet.m_Cntrl[1].m_Keys[8] = Keys.RightControl;
        }

        /// <summary>
        /// Maps a key to the text shown in the table.
        /// </summary>
        internal string GetKeyString( Keys k )
        {
	        switch ( k )
            {
            // An unbound cell (Keys.None) shows as blank.
            case Keys.None: return "";
            case Keys.Back: return "BACK";
            case Keys.Tab: return "TAB";
            case Keys.Enter: return "ENTER";
            case Keys.CapsLock: return "CAPSLOCK";
            case Keys.Escape: return "ESCAPE"; 
            case Keys.Space: return "SPACE"; 
            case Keys.PageUp: return "PAGEUP";
            case Keys.PageDown: return "PAGEDOWN";
            case Keys.End: return "END"; 
            case Keys.Home: return "HOME";
            case Keys.Left: return "LEFT";
            case Keys.Up: return "UP";
            case Keys.Right: return "RIGHT";
            case Keys.Down: return "DOWN";
            case Keys.Select: return "SELECT"; 
            case Keys.Print: return "PRINT";
            case Keys.Execute: return "EXECUTE"; 
            case Keys.PrintScreen: return "PRINTSCREEN"; 
            case Keys.Insert: return "INSERT";
            case Keys.Delete: return "DELETE";
            case Keys.Help: return "HELP";
            case Keys.D0: return "D0"; 
            case Keys.D1: return "D1";
            case Keys.D2: return "D2"; 
            case Keys.D3: return "D3"; 
            case Keys.D4: return "D4"; 
            case Keys.D5: return "D5"; 
            case Keys.D6: return "D6"; 
            case Keys.D7: return "D7"; 
            case Keys.D8: return "D8"; 
            case Keys.D9: return "D9"; 
            case Keys.A: return "A";
            case Keys.B: return "B"; 
            case Keys.C: return "C"; 
            case Keys.D: return "D"; 
            case Keys.E: return "E"; 
            case Keys.F: return "F"; 
            case Keys.G: return "G"; 
            case Keys.H: return "H"; 
            case Keys.I: return "I"; 
            case Keys.J: return "J"; 
            case Keys.K: return "K"; 
            case Keys.L: return "L"; 
            case Keys.M: return "M"; 
            case Keys.N: return "N"; 
            case Keys.O: return "O"; 
            case Keys.P: return "P"; 
            case Keys.Q: return "Q"; 
            case Keys.R: return "R"; 
            case Keys.S: return "S"; 
            case Keys.T: return "T"; 
            case Keys.U: return "U"; 
            case Keys.V: return "V"; 
            case Keys.W: return "W"; 
            case Keys.X: return "X"; 
            case Keys.Y: return "Y"; 
            case Keys.Z: return "Z"; 
            case Keys.LeftWindows: return "LWIN"; 
            case Keys.RightWindows: return "RWIN"; 
            case Keys.Apps: return "APPS"; 
            case Keys.Sleep: return "SLEEP"; 
            case Keys.NumPad0: return "NUM0"; 
            case Keys.NumPad1: return "NUM1"; 
            case Keys.NumPad2: return "NUM2"; 
            case Keys.NumPad3: return "NUM3"; 
            case Keys.NumPad4: return "NUM4"; 
            case Keys.NumPad5: return "NUM5"; 
            case Keys.NumPad6: return "NUM6"; 
            case Keys.NumPad7: return "NUM7"; 
            case Keys.NumPad8: return "NUM8"; 
            case Keys.NumPad9: return "NUM9"; 
            case Keys.Multiply: return "MULTIPLY"; 
            case Keys.Add: return "ADD"; 
            case Keys.Separator: return "|"; 
            case Keys.Subtract: return "-"; 
            case Keys.Decimal: return "."; 
            case Keys.Divide: return "/"; 
            case Keys.F1: return "F1"; 
            case Keys.F2: return "F2"; 
            case Keys.F3: return "F3"; 
            case Keys.F4: return "F4"; 
            case Keys.F5: return "F5"; 
            case Keys.F6: return "F6"; 
            case Keys.F7: return "F7"; 
            case Keys.F8: return "F8"; 
            case Keys.F9: return "F9"; 
            case Keys.F10: return "F10"; 
            case Keys.F11: return "F11"; 
            case Keys.F12: return "F12"; 
            case Keys.F13: return "F13"; 
            case Keys.F14: return "F14"; 
            case Keys.F15: return "F15"; 
            case Keys.F16: return "F16"; 
            case Keys.F17: return "F17"; 
            case Keys.F18: return "F18"; 
            case Keys.F19: return "F19"; 
            case Keys.F20: return "F20"; 
            case Keys.F21: return "F21"; 
            case Keys.F22: return "F22"; 
            case Keys.F23: return "F23"; 
            case Keys.F24: return "F24"; 
            case Keys.NumLock: return "NUMLOCK"; 
            case Keys.Scroll: return "SCROLL"; 
            case Keys.LeftShift: return "LSHIFT"; 
            case Keys.RightShift: return "RSHIFT"; 
            case Keys.LeftControl: return "LCNTRL"; 
            case Keys.RightControl: return "RCNTRL"; 
            case Keys.LeftAlt: return "LALT"; 
            case Keys.RightAlt: return "RALT"; 
            case Keys.BrowserBack: return "BROWSET BACK"; 
            case Keys.BrowserForward: return "BROWSER FORWARD"; 
            case Keys.BrowserRefresh: return "BROWSER REFRESH"; 
            case Keys.BrowserStop: return "BROWSER STOP"; 
            case Keys.BrowserSearch: return "BROWSER SEARCH"; 
            case Keys.BrowserFavorites: return "BROWSER FAV"; 
            case Keys.BrowserHome: return "BROWSER HOME"; 
            case Keys.VolumeMute: return "VOLUME MUTE"; 
            case Keys.VolumeDown: return "VOLUME DOWN"; 
            case Keys.VolumeUp: return "VOLUME UP"; 
            case Keys.MediaNextTrack: return "MEDIA NEXT"; 
            case Keys.MediaPreviousTrack: return "MEDIA PREVIOUS"; 
            case Keys.MediaStop: return "MEDIA STOP"; 
            case Keys.MediaPlayPause: return "MEDIA PLAYPAUSE"; 
            case Keys.LaunchMail: return "LAUNCH MAIL"; 
            case Keys.SelectMedia: return "SELECT MEDIA"; 
            case Keys.LaunchApplication1: return "LAUNCH APP1"; 
            case Keys.LaunchApplication2: return "LAUNCH APP2"; 
            case Keys.OemSemicolon: return "OEM SEMI"; 
            case Keys.OemPlus: return "OEM PLUS";
            case Keys.OemComma: return "OEM COMMA";
            case Keys.OemMinus: return "OEM MINUS";
            case Keys.OemPeriod: return "OEM PERIOD";
            case Keys.OemQuestion: return "OEM QUESTION";
            case Keys.OemTilde: return "OEM TILDE";
            case Keys.OemOpenBrackets: return "OEM OPENBRACKETS";
            case Keys.OemPipe: return "OEM PIPES";
            case Keys.OemCloseBrackets: return "OEM CLOSEBRACKETS";
            case Keys.OemQuotes: return "OEM QUOTES";
            case Keys.Oem8: return "OEM8";
            case Keys.OemBackslash: return "OEMBACKSLASH";
            case Keys.ProcessKey: return "PROCESS KEY";
            case Keys.Attn: return "ATTN"; 
            case Keys.Crsel: return "CRSEL"; 
            case Keys.Exsel: return "EXSEL"; 
            case Keys.EraseEof: return "ERASEEOF"; 
            case Keys.Play: return "PLAY"; 
            case Keys.Zoom: return "ZOOM"; 
            case Keys.Pa1: return "PA1"; 
            case Keys.OemClear: return "OEMCLEAR"; 
            // Any key not listed above shows as {Unknown} rather than failing.
            default:
		        return "{Unknown}";
	        }
        }

    }
}
