using System;

namespace WelvaTro
{
    /// <summary>
    /// Which translation table matched a text (LanguageManager.Translate ORs them together), and
    /// the warning bit added when the match is not exactly the level asked for.
    /// </summary>
    [Flags]
    public enum Check_String_Level
    {
        Message = 0x1,
        String = 0x2,
        Word = 0x4,
        warning = 0x100
    }
}
