namespace CaveIn
{
    /// <summary>
    /// Indices of the lines of Content\Locale\*.csv (the line number is the index) that screens name.
    /// </summary>
    public enum Strings
    {
        Yes = 18,
        No = 19,
        ExitGame = 167,             // "Exit the game?" (title screen, B)
        Quit = 0,                   // the title screen's B hint
        Select = 10,                // the title screen's A hint
        Purchase = 73,
        TitleScreen_Credit = 168,
    }

    public enum GameStrings
    {
        options = 7,
        sfxvolume = 25,
        musicvolume = 26,
        gameplay = 87,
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
        TEXT_CHANGELEVEL = 94,      // Left/Right picks the map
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
        CONTROL_PLAYER1 = 175,      // "Player 1" column
        CONTROL_PLAYER2 = 176,      // "Player 2" column
        FILE_CANCEL = 173,
        CONTROL_BACK = 9,
        CONTROL_DEFAULTS = 177,
        INGAMEMENU_KICK = 48,
        FILE_OK = 10,
        CONTROL_START = 178,
    }
}
