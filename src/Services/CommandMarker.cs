namespace MajesticHelper.Services;

/// <summary>
/// A '|' in a command's text marks where the caret is to stand once the command is typed.
/// </summary>
public static class CommandMarker
{
    /// <summary>
    /// The text without its marker; null gives an empty string.
    /// </summary>
    public static string Strip(string? text)
    {
        if (text is null) return string.Empty;
        var i = text.IndexOf('|');
        return i < 0 ? text : text.Remove(i, 1);
    }

    /// <summary>
    /// How many characters the caret goes back from the end of the stripped text to stand where the
    /// marker stood; 0 without a marker.
    /// </summary>
    public static int CaretBack(string? text)
    {
        var i = text?.IndexOf('|') ?? -1;
        return i < 0 ? 0 : text!.Length - i - 1;
    }
}
