namespace CaveIn
{
    /// <summary>
    /// Indices of the lines of Content\Locale\*.csv (the line number is the index) that screens name.
    /// </summary>
    public enum Strings
    {
        Yes = 18,
        No = 19,
        ExitGame_GameOver = 167,    // "Exit the game?" (title screen, B)
        Use = 0,                    // "Quit": the title screen's B hint
        BackActionScreen = 10,      // "Select": the title screen's A hint
        Purchase = 73,
        TitleScreen_Credit = 168,
    }

    public enum GameStrings
    {
        options = 7,
        sfxvolume = 25,
        musicvolume = 26,
        options_strings = 87,       // "Gameplay"
        back = 9,
        x_axis_reverse_strings = 169,
        on_strings = 170,
        off_strings = 171,
        save_strings = 172,
        cancel_strings = 173,
        back_strings = 9,
    }

    public enum LS
    {
        EDITORTITLE = 97,
        TEXT_BACK = 9,
        TEXT_SELECT = 10,
        TEXT_TESTMAP = 174,
        TEXT_ADJUST = 94,           // "Change Level": Left/Right picks the map
    }

    public enum StringIndex
    {
        Graphics = 63,
        On = 170,
        Off = 171,
        Apply = 28,
        Back = 9,
    }

    public enum StringTableIndex
    {
        INGAMEMENU_CONTROLS = 12,
        CONTROL_UPLEFT = 175,       // "Player 1" column
        CONTROL_UPRIGHT = 176,      // "Player 2" column
        FILE_CANCEL = 173,
        CONTROL_BACK = 9,
        CONTROL_DEFAULTS = 177,
        INGAMEMENU_KNIFE = 48,      // "Kick"
        FILE_OK = 10,
        CONTROL_START = 178,
    }
}
