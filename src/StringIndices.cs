namespace CaveIn
{
    /// <summary>
    /// Indices of the lines of Content\Locale\*.csv (the line number is the index) that screens name.
    /// </summary>
    public enum Strings
    {
        Yes = 18,
        No = 19,
        ExitGame_GameOver = 0,
        Use = 10,
        BackActionScreen = 9,
        Purchase = 73,
        TitleScreen_Credit = 57,
    }

    public enum GameStrings
    {
        options = 7,
        sfxvolume = 25,
        musicvolume = 26,
        options_strings = 87,
        back = 9,
        x_axis_reverse_strings = 87,
        on_strings = 18,
        off_strings = 19,
        save_strings = 10,
        cancel_strings = 9,
        back_strings = 9,
    }

    public enum LS
    {
        EDITORTITLE = 97,
        TEXT_BACK = 9,
        TEXT_SELECT = 10,
        TEXT_TESTMAP = 97,
        TEXT_ADJUST = 97,
    }

    public enum StringIndex
    {
        Graphics = 63,
        On = 18,
        Off = 19,
        Apply = 28,
        Back = 9,
    }

    public enum StringTableIndex
    {
        INGAMEMENU_CONTROLS = 12,
        CONTROL_UPLEFT = 12,
        CONTROL_UPRIGHT = 12,
        FILE_CANCEL = 9,
        CONTROL_BACK = 9,
        CONTROL_DEFAULTS = 12,
        INGAMEMENU_KNIFE = 12,
        FILE_OK = 10,
        CONTROL_START = 12,
    }
}
