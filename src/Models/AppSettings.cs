namespace MajesticHelper.Models;

/// <summary>
/// The contents of settings.json. The defaults are the values MainViewModel shows without settings.
/// </summary>
public sealed class AppSettings
{
    /// <summary>
    /// Virtual-key code of the key that opens the overlay; 0x09 is Tab.
    /// </summary>
    public uint OpenHotkeyVk { get; set; } = 0x09;
    /// <summary>
    /// Virtual-key code of the key that opens the admin list; 0 means none.
    /// </summary>
    public uint AdminHotkeyVk { get; set; }
    public double InjectionSpeed { get; set; } = 1.0;
    public int AdminDelayMs { get; set; } = 240;
    public int FavoritesMenuCount { get; set; } = 10;
    public bool FavoritesMenuEnabled { get; set; }
    public bool FavoritesMenuUsageSort { get; set; }
    public bool TextExpansionEnabled { get; set; } = true;
    public bool UseClipboardPaste { get; set; } = true;
    public bool TopOverlayDisabled { get; set; }
    public bool RmbAutoSend { get; set; }
    public bool DiagnosticLogEnabled { get; set; }
}
