/*
 * Runs a gamepad-driven cave map editor screen that edits a CaveData in place. OnEnterScreen loads
 * the entity templates and builds the fixed buttons, the colour swatches and one toolkit button
 * per template. Each frame, Update moves the cursor, works out which map tile and toolkit slot lie
 * under it, and on select either fires buttons, places the current template or picks a template.
 * Placed templates are kept as TemplateInstance entries in the shared CaveData, and tile stamping,
 * resizing (WallupMap then FixupMap), rendering and saving all read them. Numeric instance
 * parameters are edited through a queue of on-screen keyboard requests: Update starts them one at
 * a time and a callback writes each result back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace CaveIn
{
    /// <summary>
    /// Keeps all editor state between frames. The map itself lives in the CaveData passed to the
    /// constructor, while the screen owns the button lists, the overlay batch and the cursor.
    /// </summary>
    public class EditMapScreen : FrontEndScreen
    {
        /// <summary>
        /// Caps the number of placed instances across the whole map. The same value is also used as
        /// a vertical and horizontal pixel offset for the user parameter list and the tile instance
        /// strip.
        /// </summary>
        const int k_MaxInstances        = 200;
        /// <summary>
        /// Toolkit origin, relative to the SafeArea top-left corner.
        /// </summary>
        const int k_ToolKitX            = 600;
        const int k_ToolKitY            = 0;
        /// <summary>
        /// Each toolkit slot is 33 pixels wide (a 32-pixel icon plus 1 pixel of spacing), with 12
        /// slots to a row.
        /// </summary>
        const int k_MaxToolkitIconsPerRow = 12;
        const int k_ToolkitIconSpacing  = 1;
        const int k_ToolkitIconSize     = 32;
        /// <summary>
        /// Map cells sit at a pitch of 25 pixels. The map origin at 36,36 from SafeArea holds the
        /// border column and row, which have index -1.
        /// </summary>
        const int k_MapTileSize         = 24;
        const int k_MapPosX             = 36;
        const int k_MapPosY             = 36;
        const int k_MapTileSpacing      = 1;
        /// <summary>
        /// Pixels moved per frame at full stick deflection; the value is not scaled by frame time.
        /// </summary>
        const float k_CursorSpeed       = 8.0f;
        /// <summary>
        /// ValidateTile refuses a fifth instance on one tile.
        /// </summary>
        const int k_MaxInstancesPerTile = 4;
        /// <summary>
        /// Marks m_TileX and m_TileZ when the cursor is off the map. It is far from -1, which is a
        /// real index (the border).
        /// </summary>
        const int k_InvalidTile         = -9999;
        /// <summary>
        /// Marks that no toolkit slot is under the cursor.
        /// </summary>
        const int k_InvalidTool         = -1;

        /// <summary>
        /// Set by the exit button. Update acts on it only on a later frame where select is not
        /// pressed.
        /// </summary>
        bool m_bExit;

        MiniMap m_MiniMap;

        /// <summary>
        /// World and level are used only to compute the file slot when saving.
        /// </summary>
        int m_iWorld = -1;
        int m_iLevel;

        /// <summary>
        /// The map being edited. It is shared with the caller and changed in place.
        /// </summary>
        CaveData m_CaveData;

        Texture2D m_Cursor;
        Vector2 m_CursorPos;

        /// <summary>
        /// Index in m_ButtonIcons of the first template icon, so instance.Template plus this value
        /// gives that template's icon. With the ten fixed icons this is 10.
        /// </summary>
        int m_StartTemplateIcons;
        /// <summary>
        /// Index in m_Buttons of the first template button: 7 fixed buttons plus 11 swatches gives
        /// 18. OnClickNextTemplate and OnClickPrevTemplate add the template index to it.
        /// </summary>
        int m_StartTemplateButtons;
        /// <summary>
        /// Count of template buttons, used as the wrap point when cycling templates.
        /// </summary>
        int m_NumTemplateButtons;

        EntityTemplates m_Templates;
        /// <summary>
        /// Index into TemplateList of the template placed on select. It is separate from
        /// m_CurrentTool, which only tracks the slot under the cursor.
        /// </summary>
        int m_CurrentTemplate;

        Texture2D m_White;
        /// <summary>
        /// A second batch for the cursor and highlight frames. It stays open across the whole frame
        /// and ends last, so its sprites draw over everything drawn with the main SpriteBatch.
        /// </summary>
        SpriteBatch m_OverlaySprites;

        /// <summary>
        /// Tile under the cursor in cave coordinates: -1 is the border row or column, and
        /// k_InvalidTile means off the map.
        /// </summary>
        int m_TileX = k_InvalidTile;
        int m_TileZ = k_InvalidTile;

        /// <summary>
        /// Toolkit slot under the cursor, or k_InvalidTool.
        /// </summary>
        int m_CurrentTool       = k_InvalidTool;
        /// <summary>
        /// Remembered so that its highlight can be cleared when another template button is chosen.
        /// </summary>
        EditorButton m_CurrentToolButton;
	
        /// <summary>
        /// Fixed buttons, then swatches, then template buttons, in that order. The index ranges
        /// recorded above depend on this order.
        /// </summary>
        List<EditorButton> m_Buttons     = new List<EditorButton>();
        /// <summary>
        /// Icons indexed by EditorButton.ButtonIcon. Index 0 is the tile selection frame and index
        /// 1 is the wide frame.
        /// </summary>
        List<Texture2D> m_ButtonIcons    = new List<Texture2D>();
        List<Color> m_ColorArray         = new List<Color>();
        /// <summary>
        /// One button per instance that has user parameters. These are kept apart from m_Buttons
        /// and drawn by their own code, so their -1 icon index is never looked up.
        /// </summary>
        List<EditorButton> m_UserParams  = new List<EditorButton>();

        /// <summary>
        /// The guide keyboard request that is currently in flight. Null means the next queued
        /// request may start.
        /// </summary>
        private IAsyncResult m_KeyboardInputRequestResult = null;

        /// <summary>
        /// FIFO of keyboard prompts waiting to be shown. Each OnUserParam call adds one.
        /// </summary>
        private List<KeyboardInputRequest> m_KeyboardInputRequests = new List<KeyboardInputRequest>();

        /// <summary>
        /// Only stores its arguments; all content and buttons are built in OnEnterScreen.
        /// </summary>
        public EditMapScreen(Game game, int world, int level, CaveData caveData)
            : base(game)
        {
            m_iWorld = world;
            m_iLevel = level;
            m_CaveData = caveData;
        }

        // ========================================================================================
        // ========================================================================================
        public override void OnEnterScreen(Screen prevScreen)
        {
            CaveInGame.GameData.LoadStrings();
            base.OnEnterScreen(prevScreen);

            // The minimap draws the CaveData passed to it in Render; this screen does not give it
            // the map here.
            m_MiniMap = new MiniMap(SpriteBatch, true);

            m_Cursor = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\UI\\cursor");
            m_White = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\UI\\white");
            // The overlay batch is created here and disposed in OnExitScreen, so each entry gets a
            // fresh one.
            m_OverlaySprites = new SpriteBatch(m_White.GraphicsDevice);

            // load templates
            m_Templates = LoadTemplates();

            // EntityDesc is only filled for the length of a save, so any loaded descriptions are
            // dropped here.
            m_CaveData.EntityDesc.Clear();
            // Instances refer to templates by list index. If the file was saved against another
            // template version those indices may not match, so every instance is discarded.
            if (m_CaveData.TemplateVersion != m_Templates.Version)
                m_CaveData.TemplateInstances.Clear();

            // The load order fixes icon indices 0 to 9, which the button constructors below and
            // the render code refer to by number.
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\tileselect"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\wideframe"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\exit"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\save"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\width"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\height"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\rockcolorbutton"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\clearmap"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\width2"));
            m_ButtonIcons.Add(CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\height2"));

            // Width buttons sit above the map origin and height buttons sit to its left. Each
            // decrease/increase pair is 36 pixels apart.
            m_Buttons.Add(new EditorButton(8, new Rectangle(SafeArea.X + k_MapPosX,                SafeArea.Y + k_MapPosY - 36, k_ToolkitIconSize, k_ToolkitIconSize), new gxCursorClick(OnClickDecreaseWidth)));
            m_Buttons.Add(new EditorButton(9, new Rectangle(SafeArea.X + k_MapPosX - 36,           SafeArea.Y + k_MapPosY, k_ToolkitIconSize, k_ToolkitIconSize), new gxCursorClick(OnClickDecreaseHeight)));
            m_Buttons.Add(new EditorButton(4, new Rectangle(SafeArea.X + k_MapPosX + 36,           SafeArea.Y + k_MapPosY - 36, k_ToolkitIconSize, k_ToolkitIconSize), new gxCursorClick(OnClickIncreaseWidth)));
            m_Buttons.Add(new EditorButton(5, new Rectangle(SafeArea.X + k_MapPosX - 36,           SafeArea.Y + k_MapPosY + 36, k_ToolkitIconSize, k_ToolkitIconSize), new gxCursorClick(OnClickIncreaseHeight)));
            // Exit and save are 64-pixel-wide buttons in the bottom-right corner of the safe area.
            m_Buttons.Add(new EditorButton(2, new Rectangle(SafeArea.X + SafeArea.Width - 64,      SafeArea.Y + SafeArea.Height - k_ToolkitIconSize, 64, k_ToolkitIconSize), new gxCursorClick(OnClickExit)));
            m_Buttons.Add(new EditorButton(3, new Rectangle(SafeArea.X + SafeArea.Width - 130,     SafeArea.Y + SafeArea.Height - k_ToolkitIconSize, 64, k_ToolkitIconSize), new gxCursorClick(OnClickSave)));
            m_Buttons.Add(new EditorButton(7, new Rectangle(SafeArea.X + k_MapPosX - 36,           SafeArea.Y + k_MapPosY - 36, k_ToolkitIconSize, k_ToolkitIconSize), new gxCursorClick(OnClickClearMap)));

            // Tooltips are StringTable indices, and RenderButtons treats -1 as having no tooltip.
            m_Buttons[0].ToolTip = 139;
            m_Buttons[1].ToolTip = 140;
            m_Buttons[2].ToolTip = 139;
            m_Buttons[3].ToolTip = 140;
            m_Buttons[4].ToolTip = 142;
            m_Buttons[5].ToolTip = 141;
            m_Buttons[6].ToolTip = 143;

            // One swatch button is made per colour, so adding a colour here adds a button and
            // shifts m_StartTemplateButtons.
            m_ColorArray.Add(Color.HotPink);
            m_ColorArray.Add(Color.Red);
            m_ColorArray.Add(Color.Purple);
            m_ColorArray.Add(Color.Cyan);
            m_ColorArray.Add(Color.Blue);
            m_ColorArray.Add(Color.SeaGreen);
            m_ColorArray.Add(Color.Green);
            m_ColorArray.Add(Color.Yellow);
            m_ColorArray.Add(Color.Orange);
            m_ColorArray.Add(Color.Sienna);
            m_ColorArray.Add(Color.Brown);

            for (int i=0; i < m_ColorArray.Count; i++)
            {
                // Every swatch shares icon 6 tinted with its colour, and OnClickMapColor reads the
                // colour back from button.Color. The x position is map origin + 75 + i*33; for
                // example, i = 2 sits 141 pixels right of the map origin.
                m_Buttons.Add(new EditorButton( 6,
                                                new Rectangle(SafeArea.X + k_MapPosX + 75 + (i * (k_ToolkitIconSize + k_ToolkitIconSpacing)), SafeArea.Y + k_MapPosY - 36, k_ToolkitIconSize, k_ToolkitIconSize),
                                                new gxCursorClick(OnClickMapColor),
                                                0,
                                                m_ColorArray[i]));
                m_Buttons[m_Buttons.Count - 1].ToolTip = 144;
            }

            // Both boundaries are recorded before any template entries are appended, so template i
            // has icon m_StartTemplateIcons + i and button m_StartTemplateButtons + i.
            m_StartTemplateIcons = m_ButtonIcons.Count;
            m_StartTemplateButtons = m_Buttons.Count;

            int x = k_ToolKitX + SafeArea.X;
            int y = k_ToolKitY + SafeArea.Y;

            int iTemplate = 0;
            foreach (EntityTemplate template in m_Templates.TemplateList)
            {
                // The template index is stored as a string in UserData and parsed back in
                // OnClickTemplateButton. The icon index matches the icon added to m_ButtonIcons
                // just below.
                EditorButton button = new EditorButton( m_StartTemplateIcons + iTemplate,
                                                        new Rectangle(x, y, k_ToolkitIconSize, k_ToolkitIconSize),
                                                        new gxCursorClick(OnClickTemplateButton),
                                                        Convert.ToString(iTemplate));
                button.ToolTip = template.tooltip;

                // Each template names its own icon file under Textures\Editor.
                Texture2D toolIcon = CaveInGame.ContentManager.Load<Texture2D>(CaveInGame.Settings.MediaPath + "Textures\\Editor\\" + template.icon);

                m_ButtonIcons.Add(toolIcon);
                m_Buttons.Add(button);

                iTemplate++;

                // After every 12th template the next one starts a new row 33 pixels lower. For
                // example, template 12 (the 13th) lands back at the toolkit x origin on the second
                // row.
                if ((iTemplate % k_MaxToolkitIconsPerRow) == 0)
                {
                    x = k_ToolKitX + SafeArea.X;
                    y += k_ToolkitIconSize + k_ToolkitIconSpacing;
                }
                else
                {
                    x += k_ToolkitIconSize + k_ToolkitIconSpacing;
                }
            }

            // Equals TemplateList.Count, because one button is made per template.
            m_NumTemplateButtons = iTemplate;

            // add any user parameter buttons
            AddUserParamButtons();

            // The cursor starts in the middle of the fixed drawing area.
            m_CursorPos = new Vector2(CaveInGame.FixedDrawingWidth / 2, CaveInGame.FixedDrawingHeight / 2);
        }

        // ========================================================================================
        // ========================================================================================
        public override void OnExitScreen(Screen nextScreen)
        {
            // The lists are emptied so that a later OnEnterScreen rebuilds every button and icon
            // from scratch instead of appending duplicates.
            m_ColorArray.Clear();
            m_ButtonIcons.Clear();
            m_Buttons.Clear();
            m_UserParams.Clear();
            m_KeyboardInputRequests.Clear();
            m_OverlaySprites.Dispose();

            base.OnExitScreen(nextScreen);
        }

        // ========================================================================================
        // ========================================================================================
        public static CaveData LoadCaveData(int iWorld, int iLevel, bool bCustom)
        {
            // Returns null when storage or the container is unavailable, when loading throws, or
            // when either cave dimension is zero.
            if (CaveInGame.HasValidStorage && CaveInGame.HasValidContainer)
            {
                StorageContainer container = CaveInGame.StorageContainer;

                // Slot number is world*10 + level + 1. For example, world 2, level 3 gives 24 and
                // the file "Maps/Map024.txt"; for a custom map it gives 5024 and
                // "Maps/Map5024.txt".
                int iLevelNum = ((iWorld) * 10) + iLevel + 1;

                if (bCustom)
                    iLevelNum += 5000;

                string filename = string.Format("Maps/Map{0:D3}.txt", iLevelNum);
                string fileSys = "";

                // Custom maps are read from the storage container, and built-in maps from the
                // media folder.
                if (bCustom)
                {
                    fileSys = Path.Combine(container.Path, filename);
                }
                else
                {
                    fileSys = Path.Combine(CaveInGame.Settings.MediaPath, filename);
                }

                // Any exception during loading is swallowed and turned into a null result.
                try
                {
                    CaveData caveDataRead = new CaveData();
                    caveDataRead.Load("", fileSys, false);

                    // A map with a zero width or height is treated as absent.
                    if (caveDataRead.CaveSizeX == 0 || caveDataRead.CaveSizeZ == 0)
                        return null;

                    return caveDataRead;
                }
                catch
                {
                    return null;
                }
            }

            return null;
        }

        // ========================================================================================
        // ========================================================================================
        public static bool SaveCaveData(CaveData caveData, int iWorld, int iLevel)
        {
            // Saves always go to the custom (+5000) slot in the storage container. Returns false
            // when storage or the container is unavailable or the write fails.
            if (CaveInGame.HasValidStorage && CaveInGame.HasValidContainer)
            {
                StorageContainer container = CaveInGame.StorageContainer;

                // Uses the same slot formula as LoadCaveData with the custom offset. For example,
                // world 0, level 4 saves to "Maps/Map5005.txt".
                int iLevelNum = ((iWorld) * 10) + iLevel + 1;
                iLevelNum += 5000;

                string filename = string.Format("Maps/Map{0:D3}.txt", iLevelNum);
                string fileSys = Path.Combine(container.Path, filename);

                try
                {
                    // Any exception from Save is swallowed, and the method falls through to return
                    // false.
                    caveData.Save("", fileSys);
                    return true;
                }
                catch
                {
                }
            }
            return false;
        }
        // ========================================================================================
        // ========================================================================================
        internal EntityTemplates LoadTemplates()
        {
            // Templates always come from the media folder. Loading failure yields null.
            string fileSys = Path.Combine(CaveInGame.Settings.MediaPath, "Maps/EntityTemplates.txt");

            try
            {
                EntityTemplates templates = new EntityTemplates();
                templates.Load(fileSys);
                return templates;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Mirrors the Guide call's parameters but only queues the request; Update shows queued
        /// prompts one at a time.
        /// </summary>
        public void BeginShowKeyboardInput(string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            KeyboardInputRequest request = new KeyboardInputRequest();
            request.title = title;
            request.description = description;
            request.defaultText = defaultText;
            request.callback = callback;
            request.stateObj = state;

            m_KeyboardInputRequests.Add(request);
        }

        /// <summary>
        /// Called from the prompt's callback. Clearing the in-flight result when it matches lets
        /// Update start the next queued prompt on a later frame.
        /// </summary>
        public string EndShowKeyboardInput(IAsyncResult result)
        {
            String userInput = Guide.EndShowKeyboardInput(result);

            if (result == m_KeyboardInputRequestResult)
                m_KeyboardInputRequestResult = null;

            return userInput;
        }

        // ========================================================================================
        // ========================================================================================
        public override Screen Update(TimeSpan time, TimeSpan elapsedTime)
        {
            // While a message overlay or the guide is up, the editor takes no input and only the
            // base update runs.
            if (overlay != null || Guide.IsVisible)
                return base.Update(time, elapsedTime);

            // fire the keyboard input request if there is one, and we have none queued
            if (m_KeyboardInputRequestResult == null && m_KeyboardInputRequests.Count > 0 && !Guide.IsVisible)
            {
                // Starts the oldest queued prompt. The method then returns early, so cursor
                // movement and button handling are skipped for that frame.
                m_KeyboardInputRequestResult = Guide.BeginShowKeyboardInput(Screen.GetActivePlayerIndex(), m_KeyboardInputRequests[0].title, m_KeyboardInputRequests[0].description, m_KeyboardInputRequests[0].defaultText, m_KeyboardInputRequests[0].callback, m_KeyboardInputRequests[0].stateObj);

                if(m_KeyboardInputRequests != null)
                    m_KeyboardInputRequests.RemoveAt(0);

                return base.Update(time, elapsedTime);
            }

            //////////////////////////////////////////////////////////////////////////
            float elapsed = (float)elapsedTime.TotalSeconds;

            // update cursor
            PlayerIndex player = Screen.GetActivePlayerIndex();
            // A dead zone of 0.25 on either axis stops small stick drift from moving the cursor.
            // Tile and tool are only recomputed while the stick is moving.
            if (Math.Abs(XInputHelper.GamePads[player].ThumbStickLeftX) > 0.25f ||
                Math.Abs(XInputHelper.GamePads[player].ThumbStickLeftY) > 0.25f)
            {
                // Stick Y is negated because stick-up is positive while screen Y grows downward.
                m_CursorPos = m_CursorPos + new Vector2(XInputHelper.GamePads[player].ThumbStickLeftX * k_CursorSpeed,
                                                        -XInputHelper.GamePads[player].ThumbStickLeftY * k_CursorSpeed);

                // Keeps the cursor's top-left point inside the safe area.
                m_CursorPos.X = MathHelper.Clamp(m_CursorPos.X, SafeArea.Left, SafeArea.Right);
                m_CursorPos.Y = MathHelper.Clamp(m_CursorPos.Y, SafeArea.Top, SafeArea.Bottom);

                //////////////////////////////////////////////////////////////////////////
                // see which tile is selected
                float tileX = (m_CursorPos.X - (SafeArea.X + k_MapPosX)) / (k_MapTileSize + k_MapTileSpacing);
                // Example: a cursor 60 pixels right of the map origin gives 60 / 25 = 2.4. The
                // first 25 pixels (values 0 to just under 1) cover the border cell.
                float tileZ = (m_CursorPos.Y - (SafeArea.Y + k_MapPosY)) / (k_MapTileSize + k_MapTileSpacing);

                // Accepts 21 cells, one border column/row plus up to 20 cave cells, matching the
                // 5..20 clamp on cave size. Anything outside leaves m_TileX/m_TileZ at the invalid
                // sentinel.
                if (tileX < 0 || tileX >= 21 || tileZ < 0 || tileZ >= 21)
                {
                    m_TileX = k_InvalidTile;
                    m_TileZ = k_InvalidTile;
                }
                else
                {
                    // Truncation and the -1 shift turn 2.4 into cave column 1, and the first cell
                    // into -1, the border. The accepted range therefore gives indices -1 to 19.
                    m_TileX = (int)tileX - 1;
                    m_TileZ = (int)tileZ - 1;
                }

                //////////////////////////////////////////////////////////////////////////
                // see which tool is selected
                m_CurrentTool = (int)Math.Floor((m_CursorPos.X - (SafeArea.X + k_ToolKitX)) / (k_ToolkitIconSize + k_ToolkitIconSpacing));

                // A column left of the toolkit is negative and one right of it is held at 12, so
                // both fall through to the invalid branch below.
                if (m_CurrentTool > k_MaxToolkitIconsPerRow)
                    m_CurrentTool = k_MaxToolkitIconsPerRow;

                // Example: cursor X 70 pixels into the toolkit gives floor(70/33) = 2, and cursor
                // Y 40 pixels below SafeArea gives row 1, so the slot is 2 + 1*12 = 14. Row 0
                // starts at SafeArea.Y because k_ToolKitY is 0.
                if(m_CurrentTool >= 0 && m_CurrentTool < k_MaxToolkitIconsPerRow)
                    m_CurrentTool += (int)((m_CursorPos.Y - SafeArea.Y) / (k_ToolkitIconSize + k_ToolkitIconSpacing)) * k_MaxToolkitIconsPerRow;
                else
                    m_CurrentTool = k_InvalidTool;

                // Slots past the last template, such as an empty tail on the final row, count as
                // no tool.
                if (m_CurrentTool < 0 || m_CurrentTool >= m_Templates.TemplateList.Count)
                    m_CurrentTool = k_InvalidTool;
            }

            //////////////////////////////////////////////////////////////////////////
            // select / toggle tool
            if (MenuSelectPressed())
            {
                // check for button press
                foreach (EditorButton button in m_Buttons)
                {
                    // Every enabled button whose rectangle holds the cursor fires, so overlapping
                    // buttons would all fire on one press.
                    if (m_CursorPos.X >= button.Rect.Left && m_CursorPos.X <= button.Rect.Right &&
                        m_CursorPos.Y >= button.Rect.Top && m_CursorPos.Y <= button.Rect.Bottom &&
                        !button.Disabled)
                    {
                        button.Handler(button);
                    }
                }

                // user params
                foreach (EditorButton button in m_UserParams)
                {
                    if (m_CursorPos.X >= button.Rect.Left && m_CursorPos.X <= button.Rect.Right &&
                        m_CursorPos.Y >= button.Rect.Top && m_CursorPos.Y <= button.Rect.Bottom &&
                        !button.Disabled)
                    {
                        button.Handler(button);
                    }
                }

                // A press over the map tries to place a template. A press elsewhere only changes
                // the chosen template when it lands on a toolkit slot.
                if (m_TileX != k_InvalidTile)
                {
                    //////////////////////////////////////////////////////////////////////////
                    // place stuff on tile!
                    if (ValidateTile())
                    {
                        // The 200 limit counts every instance on the map; once it is reached,
                        // placement only plays the back sound.
                        if (m_CaveData.TemplateInstances.Count < k_MaxInstances)
                        {
                            // The template placed is the chosen one (m_CurrentTemplate), not the
                            // slot currently under the cursor.
                            EntityTemplate template = m_Templates.TemplateList[m_CurrentTemplate];

                            // modify the tiles for this template
                            if (m_CaveData.GetTile(m_TileX, m_TileZ) != null)
                            {
                                // A tile-type template replaces the whole flag set. Other
                                // templates keep the existing flags apart from TypeMask and OR in
                                // their own tile bits.
                                if (template.desc.type == EntityType.Tile)
                                    m_CaveData.GetTile(m_TileX, m_TileZ).flags = template.tile;
                                else
                                {
                                    m_CaveData.GetTile(m_TileX, m_TileZ).flags &= ~CaveTiles.TypeMask;
                                    m_CaveData.GetTile(m_TileX, m_TileZ).flags |= template.tile;
                                }
                            }

                            // Tile-type placements exist only as tile flags and leave no instance.
                            // WallupMap later resets them, FixupMap has nothing to restamp them
                            // from, and saving writes no entity for them.
                            if (template.desc.type != EntityType.Tile) // tiles can't have instances
                            {
                                // create a new template instance
                                TemplateInstance newInstance = new TemplateInstance(template.hash,
                                                                                    m_TileX, m_TileZ,
                                                                                    m_CurrentTemplate,
                                                                                    template.desc.param1,
                                                                                    template.desc.param2,
                                                                                    template.desc.param3,
                                                                                    template.desc.param4);

                                // add the new instance to the list
                                m_CaveData.TemplateInstances.Add(newInstance);

                                // Each set user parameter bit queues one keyboard prompt, in P1 to
                                // P4 order, and the instance gets a single list button regardless
                                // of how many bits are set.
                                uint userParamMask = (uint)EntityTemplateFlag.User_Param_Mask & template.flags; // grab these bits only for user params
                                if (userParamMask != 0)
                                {
                                    if ((userParamMask & (uint)EntityTemplateFlag.User_Param1) != 0) OnUserParam(0, newInstance);
                                    if ((userParamMask & (uint)EntityTemplateFlag.User_Param2) != 0) OnUserParam(1, newInstance);
                                    if ((userParamMask & (uint)EntityTemplateFlag.User_Param3) != 0) OnUserParam(2, newInstance);
                                    if ((userParamMask & (uint)EntityTemplateFlag.User_Param4) != 0) OnUserParam(3, newInstance);

                                    // create a user param button for this instance
                                    CreateUserParamButton(newInstance);
                                }
                            }

                            PlaySound_Accept();
                        }
                        else
                        {
                            PlaySound_Back();
                        }
                    }
                    else
                    {
                        PlaySound_Back();
                    }
                }
                else if (m_CurrentTool != k_InvalidTool)
                {
                    // Picks the hovered toolkit slot as the template to place from now on.
                    m_CurrentTemplate = m_CurrentTool;
                }
            }
            else if (!MenuFunction1Pressed())
            {
                // Back is ignored while Function1 is held.
                if (MenuBackPressed())
                {
                    //////////////////////////////////////////////////////////////////////////
                    // kill stuff on tile
                    List<TemplateInstance> removeList = new List<TemplateInstance>();
                    List<EditorButton> removeParamList = new List<EditorButton>();
                    // Matches are collected first and removed afterwards, because removing from a
                    // List while enumerating it throws.
                    foreach(TemplateInstance instance in m_CaveData.TemplateInstances)
                    {
                        // When m_TileX is the invalid sentinel, nothing matches and this only plays
                        // the accept sound.
                        if(instance.X == m_TileX && instance.Z == m_TileZ)
                        {
                            removeList.Add(instance);

                            // Only instances whose template has user parameters own a list button,
                            // so only their buttons are searched for.
                            EntityTemplate template = m_Templates.TemplateList[instance.Template];
                            uint flags = template.flags;
                            if ((flags & (uint)EntityTemplateFlag.User_Param_Mask) != 0) // user param mask
                            {
                                foreach (EditorButton button in m_UserParams)
                                {
                                    // Takes the first button whose UserData is this exact
                                    // instance; each instance gets at most one.
                                    if ((button.UserData as TemplateInstance) == instance)
                                    {
                                        removeParamList.Add(button);
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    foreach (TemplateInstance instance in removeList)
                    {
                        // Removes every instance on the tile, so up to four can go in one press.
                        m_CaveData.TemplateInstances.Remove(instance);
                    }

                    if (removeParamList.Count > 0)
                    {
                        foreach (EditorButton button in removeParamList)
                        {
                            m_UserParams.Remove(button);
                        }

                        // rearange the user param buttons
                        int y = SafeArea.Y + k_MaxInstances + k_MapTileSize;
                        foreach (EditorButton button in m_UserParams)
                        {
                            button.Rect.Y = y;
                            y += k_MapTileSize;
                        }
                    }

                    PlaySound_Accept();
                }
                else if(XInputHelper.GamePads[Screen.GetActivePlayerIndex()].RightPressed)
                {
                    // D-pad right and left cycle the chosen template, wrapping at either end.
                    OnClickNextTemplate();
                }
                else if (XInputHelper.GamePads[Screen.GetActivePlayerIndex()].LeftPressed)
                {
                    OnClickPrevTemplate();
                }
                else if (m_bExit)
                {
                    PlaySound_Back();
                    // The map is not saved here; unsaved edits stay only in the shared CaveData.
                    return new EditorScreen(GameInstance);
                }
            }

            if (m_MiniMap != null)
            {
                // Advanced by real elapsed seconds, unlike cursor movement, which is per frame.
                m_MiniMap.Update(elapsed); 
            }
            return base.Update(time, elapsedTime);
        }

        // ========================================================================================
        // ========================================================================================
        public override void Render()
        {
            IGraphicsDeviceService device = (IGraphicsDeviceService)GameInstance.Services.GetService(typeof(IGraphicsDeviceService));

            GraphicsDevice graphics = device.GraphicsDevice;

            // Clears colour and depth to black before any 2D drawing.
            graphics.Clear (ClearOptions.Target | ClearOptions.DepthBuffer, Color.Black, 1.0f, 0);

            RenderBackground();
            // Font and the overlay batch stay open for the whole frame. The main SpriteBatch is
            // begun and ended several times in between.
            Font.Begin();
            m_OverlaySprites.Begin();

            // render the map
            if(m_MiniMap != null)
            {
                // Cave cell 0 is drawn one tile in from the map origin, which leaves room for the
                // border row and column at index -1.
                int regionX = SafeArea.X + k_MapPosX + k_MapTileSize;
                int regionY = SafeArea.Y + k_MapPosY + k_MapTileSize;
                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                m_MiniMap.Render(regionX, regionY, k_MapTileSize, k_MapTileSpacing, m_CaveData, null, 1.0f);

                // Frames the hovered tile, using the same pitch as the tile math in Update.
                if (m_TileX != k_InvalidTile)
                {
                    m_OverlaySprites.Draw(m_ButtonIcons[0],
                                            new Rectangle(regionX + (m_TileX * (k_MapTileSize + k_MapTileSpacing)), regionY + (m_TileZ * (k_MapTileSize + k_MapTileSpacing)), k_MapTileSize, k_MapTileSize),
                                            null,
                                            Color.White,
                                            0.0f,
                                            Vector2.Zero,
                                            SpriteEffects.None,
                                            0.0f);
                }
                SpriteBatch.End();
            }

            // Instances, the hovered-tile strip and the buttons share one main batch.
            SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
            {
                RenderInstances();
                RenderTile();
                RenderButtons();
            }
            SpriteBatch.End();

            // The cursor sprite's top-left corner is the cursor point, matching the hit tests,
            // which use m_CursorPos directly.
            m_OverlaySprites.Draw(m_Cursor,
                                        new Rectangle((int)m_CursorPos.X, (int)m_CursorPos.Y, k_ToolkitIconSize, k_ToolkitIconSize),
                                        Color.White);

            Font.End();

            //////////////////////////////////////////////////////////////////////////
            // Overlay
            if (overlay != null)
            {
                // A 75%-opaque black quad over the whole drawing area dims the editor behind the
                // message.
                Color overlayColor = new Color(Color.Black, 0.75f);

                SpriteBatch.Begin(SpriteBlendMode.AlphaBlend);
                SpriteBatch.Draw(m_White, new Rectangle(0, 0, CaveInGame.FixedDrawingWidth, CaveInGame.FixedDrawingHeight), overlayColor);
                SpriteBatch.End();
            }

            // Ending the overlay batch after the dimming quad draws the cursor and highlight
            // frames above the dim.
            m_OverlaySprites.End();

            // The message is drawn last so that it sits on top of everything.
            if(overlay !=null)
                overlay.Render();
        }

        // ========================================================================================
        // ========================================================================================
        internal void RenderButtons()
        {
            foreach (EditorButton button in m_Buttons)
            {
                // Icons are tinted by button.Color, which is how the swatches show their colour.
                SpriteBatch.Draw(m_ButtonIcons[button.ButtonIcon],
                    button.Rect, button.Color);

                // A hovered button gets the tile frame and its tooltip at the bottom-left.
                // RenderTile writes its coordinate text in that same spot.
                if (m_CursorPos.X >= button.Rect.Left && m_CursorPos.X <= button.Rect.Right &&
                    m_CursorPos.Y >= button.Rect.Top && m_CursorPos.Y <= button.Rect.Bottom)
                {
                    m_OverlaySprites.Draw(m_ButtonIcons[0], button.Rect, null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.0f);

                    if(button.ToolTip != -1)
                        Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y + SafeArea.Height - k_ToolkitIconSize, CaveInGame.StringTable[button.ToolTip], Color.White.ToVector4(), FontFlags.Left);
                }
                else if (button.Hilite)
                {
                    // Hilite marks the chosen template button even when the cursor is elsewhere.
                    m_OverlaySprites.Draw(m_ButtonIcons[0], button.Rect, null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 0.0f);
                }
            }

            //////////////////////////////////////////////////////////////////////////
            // render user parameter buttons
            {
                int regionX = (SafeArea.X + k_MapPosX + k_MapTileSize);
                int regionY = (SafeArea.Y + k_MapPosY + k_MapTileSize);

                if (m_UserParams.Count > 0)
                {
                    // The list header is drawn only when at least one instance has user
                    // parameters.
                    Font.Draw(FontStyle.Adventure8, SafeArea.X + k_ToolKitX + k_ToolkitIconSize, SafeArea.Y + k_MaxInstances, CaveInGame.StringTable[145], Color.White.ToVector4(), FontFlags.Left);

                    foreach (EditorButton button in m_UserParams)
                    {
                        // UserData on these buttons is always the TemplateInstance given to
                        // CreateUserParamButton.
                        TemplateInstance instance = button.UserData as TemplateInstance;
                        EntityTemplate template = m_Templates.TemplateList[instance.Template];

                        //////////////////////////////////////////////////////////////////////////
                        SpriteBatch.Draw(m_ButtonIcons[instance.Template + m_StartTemplateIcons],
                            new Rectangle(button.Rect.Left, button.Rect.Top, k_MapTileSize, k_MapTileSize),
                            null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 1);

                        // Shows the current parameter values to the right of the template icon.
                        Font.Draw(FontStyle.Adventure8, button.Rect.Left + (k_MapTileSize), button.Rect.Top + 4, FormatUserParamString(instance), Color.White.ToVector4(), FontFlags.Left);

                        // Hovering a list row frames the row and also frames that instance's tile
                        // on the map in yellow, linking the list to the map.
                        if (m_CursorPos.X >= button.Rect.Left && m_CursorPos.X <= button.Rect.Right &&
                             m_CursorPos.Y >= button.Rect.Top && m_CursorPos.Y <= button.Rect.Bottom)
                        {
                            m_OverlaySprites.Draw(m_ButtonIcons[1], button.Rect, null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 1);
                            m_OverlaySprites.Draw(m_ButtonIcons[0], new Rectangle(regionX + (instance.X * (k_MapTileSize + k_MapTileSpacing)),
                                                                                  regionY + (instance.Z * (k_MapTileSize + k_MapTileSpacing)),
                                                                                  k_MapTileSize,
                                                                                  k_MapTileSize), 
                                                                                  null, Color.Yellow, 0.0f, Vector2.Zero, SpriteEffects.None, 0.0f);

                            if (button.ToolTip != -1)
                                Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y + SafeArea.Height - k_ToolkitIconSize, CaveInGame.StringTable[button.ToolTip], Color.White.ToVector4(), FontFlags.Left);
                        }
                    }
                }
            }
        }
        // ========================================================================================
        // ========================================================================================
        internal void RenderInstances()
        {
            // Uses the same origin and pitch as the minimap and the tile highlight in Render, so
            // icons line up with cells.
            int regionX = (SafeArea.X + k_MapPosX + k_MapTileSize);
            int regionY = (SafeArea.Y + k_MapPosY + k_MapTileSize);

            foreach (TemplateInstance instance in m_CaveData.TemplateInstances)
            {
                // Instances sharing a tile are drawn at the same rectangle, so they overlap.
                SpriteBatch.Draw(m_ButtonIcons[instance.Template + m_StartTemplateIcons],
                    new Rectangle(regionX + (instance.X * (k_MapTileSize + k_MapTileSpacing)), 
                                  regionY + (instance.Z * (k_MapTileSize + k_MapTileSpacing)), 
                                  k_MapTileSize, 
                                  k_MapTileSize),
                    null, Color.White, 0.0f, Vector2.Zero, SpriteEffects.None, 1);
            }
        }

        // ========================================================================================
        // ========================================================================================
        internal void RenderTile()
        {
            // Nothing is shown when the cursor is off the map.
            if (m_TileX == k_InvalidTile)
                return;

            int i = 0;

            // Example: tile 3,7 shows "X03, Y07", and the border column shows "X-01".
            Font.Draw(FontStyle.Adventure16, SafeArea.X, SafeArea.Y + SafeArea.Height - k_ToolkitIconSize, string.Format("X{0:D2}, Y{1:D2}", m_TileX, m_TileZ), Color.White.ToVector4(), FontFlags.Left);

            foreach (TemplateInstance inst in m_CaveData.TemplateInstances)
            {
                if (inst.X == m_TileX && inst.Z == m_TileZ)
                {
                    // Lists every instance on the hovered tile in a strip along the bottom,
                    // starting 200 pixels in from SafeArea's left edge; the i-th sits 24*i further
                    // right.
                    SpriteBatch.Draw(m_ButtonIcons[inst.Template + m_StartTemplateIcons],
                        new Rectangle(SafeArea.X + (k_MapTileSize * i) + k_MaxInstances, SafeArea.Y + SafeArea.Height - k_MapTileSize, k_MapTileSize, k_MapTileSize), Color.White);
                    i++;
                }
            }
        }

        /// <summary>
        /// Only enabled parameters are listed, each with two decimals. Example: with P1 = 1.5 and
        /// P3 = 2 enabled, the result is " 1.50  2.00".
        /// </summary>
        public string FormatUserParamString(TemplateInstance t)
        {
            EntityTemplate template = m_Templates.TemplateList[t.Template];
            string buffer = "";

            if ((template.flags & (uint)EntityTemplateFlag.User_Param1) != 0)
                buffer += string.Format(" {0:F2}", (float)t.P1);

            if ((template.flags & (uint)EntityTemplateFlag.User_Param2) != 0)
                buffer += string.Format("  {0:F2}", (float)t.P2);

            if ((template.flags & (uint)EntityTemplateFlag.User_Param3) != 0)
                buffer += string.Format("  {0:F2}", (float)t.P3);

            if ((template.flags & (uint)EntityTemplateFlag.User_Param4) != 0)
                buffer += string.Format("  {0:F2}", (float)t.P4);

            return buffer;
        }

        // ========================================================================================
        // ========================================================================================
        public bool ValidateTile()
        {
            // Checks whether m_CurrentTemplate may go on the tile at m_TileX, m_TileZ.
            EntityTemplate template = m_Templates.TemplateList[m_CurrentTemplate];

            // IgnoreTile templates may sit on the border (-1) and beyond the cave size, though
            // still inside the 21-cell grid Update accepts.
            if ((template.flags & (uint)EntityTemplateFlag.IgnoreTile) == 0)
            {
                if (m_TileX < 0 || m_TileX >= m_CaveData.CaveSizeX || m_TileZ < 0 || m_TileZ >= m_CaveData.CaveSizeZ)
                    return false;
            }

            int iTileInstanceCount = 0;

            foreach (TemplateInstance instance in m_CaveData.TemplateInstances)
            {
                // If the map already holds an instance of the current template and that template
                // has AffectsNeighbors, placement fails anywhere; such a template may appear only
                // once.
                if ((m_Templates.TemplateList[instance.Template].flags & (uint)EntityTemplateFlag.AffectsNeighbors) != 0 && instance.Template == m_CurrentTemplate)
                    return false;

                if (instance.X == m_TileX && instance.Z == m_TileZ)
                {
                    iTileInstanceCount++;

                    // don't overlap a neighbor
                    uint thisFlags = template.flags;
                    uint checkFlags = m_Templates.TemplateList[instance.Template].flags;

                    // Two IsNeighbor templates may not share a tile.
                    if ((thisFlags & (uint)EntityTemplateFlag.IsNeighbor) != 0 &&
                         (checkFlags & (uint)EntityTemplateFlag.IsNeighbor) !=0 )
                        return false;

                    // The count includes instances already seen on this tile. Once four are found
                    // the tile is full, so a fifth is refused.
                    if (iTileInstanceCount >= k_MaxInstancesPerTile)
                        return false;
                }
            }

            return true;
        }

        // ========================================================================================
        // ========================================================================================
        internal void FixupMap()
        {
            // Instances are removed in a second pass, after enumeration, for the same reason as in
            // Update.
            List<TemplateInstance> removeList = new List<TemplateInstance>();
            List<EditorButton> removeParamList = new List<EditorButton>();

            foreach (TemplateInstance instance in m_CaveData.TemplateInstances)
            {
                // Only the upper bounds are tested, because resizing never moves the origin.
                // AllowOutSide templates survive past the edge.
                if ((instance.X >= m_CaveData.CaveSizeX || instance.Z >= m_CaveData.CaveSizeZ) &&
                     (m_Templates.TemplateList[instance.Template].flags & (uint)EntityTemplateFlag.AllowOutSide) == 0)
                {
                    removeList.Add(instance);

                    EntityTemplate template = m_Templates.TemplateList[instance.Template];
                    uint flags = template.flags;
                    if ((flags & (uint)EntityTemplateFlag.User_Param_Mask) != 0) // user param mask
                    {
                        foreach (EditorButton button in m_UserParams)
                        {
                            if ((button.UserData as TemplateInstance) == instance)
                            {
                                removeParamList.Add(button);
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Surviving instances restamp their tile bits onto the freshly walled map.
                    if (m_CaveData.GetTile(instance.X, instance.Z) != null)
                    {
                        // The same test as placement in Update: tile templates overwrite the flags,
                        // and other templates mask and OR.
                        if (m_Templates.TemplateList[instance.Template].desc.type == EntityType.Tile)
                            m_CaveData.GetTile(instance.X, instance.Z).flags = m_Templates.TemplateList[instance.Template].tile;
                        else
                        {
                            m_CaveData.GetTile(instance.X, instance.Z).flags &= ~CaveTiles.TypeMask;
                            m_CaveData.GetTile(instance.X, instance.Z).flags |= m_Templates.TemplateList[instance.Template].tile;
                        }
                    }
                }
            }

            foreach (TemplateInstance instance in removeList)
            {
                m_CaveData.TemplateInstances.Remove(instance);
            }

            foreach (EditorButton button in removeParamList)
            {
                m_UserParams.Remove(button);
            }

            // rearange the user param buttons, as a removal in Update does
            int y = SafeArea.Y + k_MaxInstances + k_MapTileSize;
            foreach (EditorButton button in m_UserParams)
            {
                button.Rect.Y = y;
                y += k_MapTileSize;
            }
        }
        // ========================================================================================
        // ========================================================================================
        internal void WallupMap()
        {
            // The outer ring becomes Wall and everything inside becomes Flat.
            for (int x=0; x < m_CaveData.CaveSizeX; x++)
            for (int z=0; z < m_CaveData.CaveSizeZ; z++)
            {
                if (m_CaveData.GetTile(x, z) != null)
                {
                    // Example for a 5x5 cave: tiles with x or z equal to 0 or 4 become walls, and
                    // the inner 3x3 becomes flat.
                    if (x == 0 || z == 0 || x == m_CaveData.CaveSizeX-1 || z == m_CaveData.CaveSizeZ-1)
                        m_CaveData.GetTile(x, z).flags = CaveTiles.Wall;
                    else
                        m_CaveData.GetTile(x, z).flags = CaveTiles.Flat;
                }
            }
        }

        // ========================================================================================
        // ========================================================================================
        internal void CreateUserParamButton(TemplateInstance instance)
        {
            // New rows stack 25 pixels apart, the first 225 pixels below SafeArea.Y. Each row is
            // 400 pixels wide, starting at the toolkit's x origin.
            EditorButton button = new EditorButton(-1,
                        new Rectangle(SafeArea.X + k_ToolKitX, SafeArea.Y + k_MaxInstances + ((k_MapTileSize + k_MapTileSpacing) * (m_UserParams.Count+1)), 400, k_MapTileSize),
                        new gxCursorClick(OnClickEditUserParams),
                        instance);

            EntityTemplate template = m_Templates.TemplateList[instance.Template];

            m_UserParams.Add(button);
            // The row shows the template's tooltip on hover.
            button.ToolTip = template.tooltip;
        }

        // ========================================================================================
        //
        // Create a user param button for all existing instances with user parameters
        // ========================================================================================
        internal void AddUserParamButtons()
        {
            // Rebuilds the list rows for instances loaded with the map; OnEnterScreen calls it
            // after the template buttons exist.
            foreach (TemplateInstance instance in m_CaveData.TemplateInstances)
            {
                EntityTemplate template = m_Templates.TemplateList[instance.Template];

                if ((template.flags & (uint)EntityTemplateFlag.User_Param_Mask) != 0)
                {
                    CreateUserParamButton(instance);
                }
            }
        }

        // ========================================================================================
        // ========================================================================================
        public override void OnCreateDevice()
        {
            // Adds nothing beyond the base behaviour.
            base.OnCreateDevice();
        }

        #region Actions
        // ========================================================================================
        // ========================================================================================
        public void OnClickClearMap(EditorButton button)
        {
            // Removes all instances and their list rows, then resets the tiles to a wall ring
            // around a flat floor at the current size.
            m_CaveData.TemplateInstances.Clear();
            m_UserParams.Clear();
            WallupMap();
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickMapColor(EditorButton button)
        {
            // Tint and map colour are the same value, taken from the swatch button clicked.
            m_CaveData.CaveColorInt = button.Color;
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickExit(EditorButton button)
        {
            // Only sets the flag; Update performs the screen change.
            m_bExit = true;
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickSave(EditorButton button)
        {
            // EntityDesc is rebuilt from instances just for this save.
            m_CaveData.EntityDesc.Clear();
            foreach (TemplateInstance instance in m_CaveData.TemplateInstances)
            {
                EntityDesc e = new EntityDesc();
                EntityTemplate template = m_Templates.TemplateList[instance.Template];

                // Tile templates contribute no entity.
                if (template.desc.type != EntityType.Tile)
                {
                    e.type = template.desc.type;
                    e.x = instance.X;
                    // Height comes from the template, while X and Z come from the instance.
                    e.y = template.desc.fY;
                    e.z = instance.Z;
                    e.param1 = instance.P1;
                    e.param2 = instance.P2;
                    e.param3 = instance.P3;
                    e.param4 = instance.P4;
                    m_CaveData.EntityDesc.Add(e);
                }
            }

            // Stamping the current template version lets OnEnterScreen keep these instances the
            // next time the map is edited with the same templates.
            m_CaveData.TemplateVersion = m_Templates.Version;
            bool bSaved = EditMapScreen.SaveCaveData(m_CaveData, m_iWorld, m_iLevel);
            // Cleared again so that EntityDesc is empty between saves, as OnEnterScreen also
            // ensures.
            m_CaveData.EntityDesc.Clear();

            // Shows a success or failure message. Update ignores editor input while this overlay
            // is set.
            overlay = new MessageOverlay(GameInstance, this, CaveInGame.StringTable[bSaved ? 152 : 78]);
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickDecreaseWidth(EditorButton button)
        {
            // Width and height stay within 5..20. Both run WallupMap before FixupMap so
            // instances restamp tiles.
            m_CaveData.CaveSizeX = Utils.Clamp(m_CaveData.CaveSizeX - 1, 5, 20);
            // At width 5 the clamp keeps 5, but the map is still rewalled, so tile-template edits
            // are reset anyway.
            WallupMap();
            FixupMap();
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickDecreaseHeight(EditorButton button)
        {
            // Same as the width change, applied to the Z dimension.
            m_CaveData.CaveSizeZ = Utils.Clamp(m_CaveData.CaveSizeZ - 1, 5, 20);
            WallupMap();
            FixupMap();
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickIncreaseWidth(EditorButton button)
        {
            // At width 20 the clamp holds the size, and the map is still rewalled and fixed up.
            m_CaveData.CaveSizeX = Utils.Clamp(m_CaveData.CaveSizeX + 1, 5, 20);
            WallupMap();
            FixupMap();
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickIncreaseHeight(EditorButton button)
        {
            // Same as the width increase, applied to the Z dimension.
            m_CaveData.CaveSizeZ = Utils.Clamp(m_CaveData.CaveSizeZ + 1, 5, 20);
            WallupMap();
            FixupMap();
        }
        // ========================================================================================
        // ========================================================================================
        public void OnUserParam(int iParam, TemplateInstance inst)
        {
            // The prompt title is the template's tooltip string, and the description is the chosen
            // parameter's name.
            EntityTemplate template = m_Templates.TemplateList[inst.Template];
            string title = CaveInGame.StringTable[template.tooltip];
            string description = "";
            double paramIn = 0;

            // 0 to 2 select P1 to P3; 3 or any other value selects P4.
            switch (iParam)
            {
                case 0:
                    paramIn = inst.P1;
                    description = CaveInGame.StringTable[template.param1Name];
                    break;

                case 1:
                    paramIn = inst.P2;
                     description = CaveInGame.StringTable[template.param2Name];
                    break;

                case 2:
                    paramIn = inst.P3;
                     description = CaveInGame.StringTable[template.param3Name];
                    break;

                default:
                    paramIn = inst.P4;
                     description = CaveInGame.StringTable[template.param4Name];
                    break;
            }

            // The prompt opens with the parameter's current value as its text.
            string defaultText = Convert.ToString(paramIn);
            // Carries the parameter index and instance through to OnUserParamChanged.
            object stateObject = new UserParamRequest(iParam, inst);

            // The prompt is only queued here; several calls in a row are shown one after another.
            BeginShowKeyboardInput(title, description, defaultText, OnUserParamChanged, stateObject);
        }

        public void OnUserParamChanged(IAsyncResult result)
        {
            // This also releases the in-flight slot so that the next queued prompt can start.
            string userInput = EndShowKeyboardInput(result);

            double paramOut = 0.0;
            // If the input cannot be parsed, the parameter keeps its old value.
            if (CaveData.ProcessParamToken(userInput, out paramOut))
            {
                UserParamRequest r = result.AsyncState as UserParamRequest;
                // Mirrors the index mapping in OnUserParam, so a prompt writes back to the same
                // parameter it showed.
                switch (r.UserParamID)
                {
                    case 0: r.Instance.P1 = paramOut; break;
                    case 1: r.Instance.P2 = paramOut; break;
                    case 2: r.Instance.P3 = paramOut; break;
                    default: r.Instance.P4 = paramOut; break;
                }
            }
        }

        // ========================================================================================
        // ========================================================================================
        public void OnClickEditUserParams(EditorButton button)
        {
            // Clicking a list row re-prompts every enabled parameter of that instance, in order.
            TemplateInstance inst = button.UserData as TemplateInstance;
            EntityTemplate template = m_Templates.TemplateList[inst.Template];

            uint userParamMask = (uint)EntityTemplateFlag.User_Param_Mask & template.flags; // grab these bits only for user params
            if (userParamMask != 0)
            {
                if ((userParamMask & (uint)EntityTemplateFlag.User_Param1) != 0) OnUserParam(0, inst);
                if ((userParamMask & (uint)EntityTemplateFlag.User_Param2) != 0) OnUserParam(1, inst);
                if ((userParamMask & (uint)EntityTemplateFlag.User_Param3) != 0) OnUserParam(2, inst);
                if ((userParamMask & (uint)EntityTemplateFlag.User_Param4) != 0) OnUserParam(3, inst);
            }
        }
        // ========================================================================================
        // ========================================================================================
        public void OnClickTemplateButton(EditorButton button)
        {
            // find the template button
            m_CurrentTool = int.Parse(button.UserData as String);

            // Moves the highlight from the previous template button to this one.
            if (m_CurrentToolButton != null)
                m_CurrentToolButton.Hilite = false;

            m_CurrentToolButton = button;
            button.Hilite = true;
        }

        // ========================================================================================
        // ========================================================================================
        public void OnClickNextTemplate()
        {
            // Example with 5 templates: moving from index 4 wraps to 0, whose button is
            // m_Buttons[18] with the current fixed layout.
            if (m_NumTemplateButtons > 0)
            {
                int i = m_CurrentTemplate + 1;

                if (i >= m_NumTemplateButtons)
                    i = 0;

                if (m_CurrentToolButton != null)
                    m_CurrentToolButton.Hilite = false;

                m_CurrentTemplate = i;
                // The button index relies on template buttons following the fixed buttons and
                // swatches in m_Buttons.
                m_CurrentToolButton = m_Buttons[i + m_StartTemplateButtons];
                m_CurrentToolButton.Hilite = true;
            }
        }

        // ========================================================================================
        // ========================================================================================
        public void OnClickPrevTemplate()
        {
            if (m_NumTemplateButtons > 0)
            {
                // Moving back from index 0 wraps to the last template, m_NumTemplateButtons - 1.
                int i = m_CurrentTemplate - 1;

                if (i < 0)
                    i = m_NumTemplateButtons - 1;

                if (m_CurrentToolButton != null)
                    m_CurrentToolButton.Hilite = false;

                m_CurrentTemplate = i;
                m_CurrentToolButton = m_Buttons[i + m_StartTemplateButtons];
                m_CurrentToolButton.Hilite = true;
            }
        }
        #endregion
    }
}
