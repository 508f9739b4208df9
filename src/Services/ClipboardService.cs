using System.Windows;

namespace MajesticHelper.Services;

/// <summary>
/// WPF's clipboard, which another program may hold for a moment.
/// </summary>
public static class ClipboardService
{
    /// <summary>
    /// Puts the text on the clipboard, trying a few times; false when the clipboard can't be had.
    /// </summary>
    public static bool TrySetText(string text)
    {
        for (var attempt = 0; attempt < 5; attempt++)
        {
            try
            {
                Clipboard.SetText(text);
                return true;
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                Thread.Sleep(50);
            }
        }
        return false;
    }
}
