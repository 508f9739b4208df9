using MajesticHelper.Helpers;
using MajesticHelper.Models;
using MajesticHelper.ViewModels;

namespace MajesticHelper.Services;

/// <summary>
/// Types text into the window that has the keyboard, with SendInput. It awaits between keys, so
/// the dispatcher, and with it the input hooks, keeps running while it types.
/// </summary>
public sealed class InputSender
{
    /// <summary>The pause between typed characters at speed 1.0.</summary>
    private const int CharPauseMs = 20;
    private readonly MainViewModel _main;

    public InputSender(MainViewModel main) => _main = main;

    private int Pause => (int)(CharPauseMs / (_main.Settings?.InjectionSpeed ?? 1.0));

    /// <summary>
    /// A command from the launcher: typed with Enter once the overlay has hidden.
    /// </summary>
    public async Task SendCommandAsync(string command)
    {
        await WaitForOtherWindowAsync();
        DebugLog.Write($"SEND command {command}");
        await TypeAsync(command);
        await PressAsync(NativeMethods.VK_RETURN);
    }

    /// <summary>
    /// The admin list: each command typed with Enter, in order, AdminDelayMs apart.
    /// </summary>
    public async Task SendAdminAsync(IReadOnlyList<string> commands)
    {
        await WaitForOtherWindowAsync();
        foreach (var command in commands)
        {
            DebugLog.Write($"SEND admin {command}");
            await TypeAsync(command);
            await PressAsync(NativeMethods.VK_RETURN);
            await Task.Delay(_main.AdminDelayMs);
        }
    }

    /// <summary>
    /// An item typed in place of what was typed for it (erase characters): a command without its
    /// marker, the caret then put where the marker stood; an answer with its variables asked for,
    /// and nothing sent when that is cancelled. Enter follows when asked.
    /// </summary>
    public async Task SendItemAsync(MenuNode node, int erase, bool enter)
    {
        var text = node.IsCommand ? CommandMarker.Strip(node.Text) : _main.ResolveAnswerText?.Invoke(node);
        if (text is null) return;
        await WaitForOtherWindowAsync();
        DebugLog.Write($"SEND item {node.Name}, erase {erase}, enter {enter}");
        await PressAsync(NativeMethods.VK_BACK, erase);
        await TypeAsync(text);
        if (node.IsCommand) await PressAsync(NativeMethods.VK_LEFT, CommandMarker.CaretBack(node.Text));
        if (enter) await PressAsync(NativeMethods.VK_RETURN);
    }

    /// <summary>
    /// Waits, a second at most, until no window of this program has the keyboard.
    /// </summary>
    private static async Task WaitForOtherWindowAsync()
    {
        for (var i = 0; i < 40 && NativeMethods.IsOwnWindowForeground(); i++) await Task.Delay(25);
        await Task.Delay(50);
    }

    /// <summary>
    /// With UseClipboardPaste the text is put on the clipboard and Ctrl+V pressed; else, or when
    /// the clipboard can't be had, each character is typed, the pause divided by InjectionSpeed.
    /// </summary>
    private async Task TypeAsync(string text)
    {
        if (text.Length == 0) return;
        if (_main.UseClipboardPaste && ClipboardService.TrySetText(text))
        {
            NativeMethods.SendKey(NativeMethods.VK_CONTROL);
            NativeMethods.SendKey(NativeMethods.VK_V);
            NativeMethods.SendKey(NativeMethods.VK_V, up: true);
            NativeMethods.SendKey(NativeMethods.VK_CONTROL, up: true);
            await Task.Delay(100);
            return;
        }
        foreach (var c in text.Replace("\r", string.Empty))
        {
            NativeMethods.SendChar(c);
            await Task.Delay(Pause);
        }
    }

    private async Task PressAsync(ushort vk, int times = 1)
    {
        for (var i = 0; i < times; i++)
        {
            NativeMethods.SendKey(vk);
            NativeMethods.SendKey(vk, up: true);
            await Task.Delay(Pause);
        }
    }
}
