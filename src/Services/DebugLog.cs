using System.IO;

namespace MajesticHelper.Services;

/// <summary>
/// The diagnostic log: debug.log in the data folder, written only while enabled.
/// </summary>
public static class DebugLog
{
    public static bool Enabled { get; set; }
    public static string Folder { get; set; } = string.Empty;

    public static void Write(string message)
    {
        if (!Enabled) return;
        try { File.AppendAllText(Path.Combine(Folder, "debug.log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}"); }
        catch (IOException) { }
    }
}
