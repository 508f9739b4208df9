using System.Runtime.InteropServices;
using MajesticHelper.Helpers;
using MajesticHelper.Models;
using MajesticHelper.ViewModels;
using MajesticHelper.Views;

namespace MajesticHelper.Services;

/// <summary>
/// The global low-level keyboard and mouse hooks: the overlay's hotkeys, hotkey rebinding, text
/// expansion and the favourites menu. Input that SendInput made is passed over, and all that acts
/// on windows or sends keys is queued on the dispatcher, never done inside the hook call.
/// </summary>
public sealed class InputHookService : IDisposable
{
    private readonly MainViewModel _main;
    private readonly DataService _data;
    private readonly SearchService _search;
    private readonly MainWindow _window;
    private readonly InputSender _sender;
    private readonly ShortcutMatcher _matcher;
    private readonly FavoritesMenuWindow _menu = new();
    // The delegates are kept here so that they live as long as the hooks.
    private readonly NativeMethods.HookProc _keyboardProc;
    private readonly NativeMethods.HookProc _mouseProc;
    private readonly IntPtr _keyboardHook;
    private readonly IntPtr _mouseHook;
    private bool _rebinding;
    private IntPtr _foreground;
    private string _query = string.Empty;
    private bool _querySelected;

    public InputHookService(MainViewModel main, DataService data, SearchService search, MainWindow window)
    {
        _main = main;
        _data = data;
        _search = search;
        _window = window;
        _sender = new InputSender(main);
        _matcher = new ShortcutMatcher(search);
        // The view model sets IsRebinding before it raises either event.
        void FollowRebind() => _rebinding = main.IsRebinding;
        main.RebindStartRequested += FollowRebind;
        main.RebindFinished += FollowRebind;
        main.ExecuteRequested += command => _ = _sender.SendCommandAsync(command);
        main.AdminExecuteRequested += commands => _ = _sender.SendAdminAsync(commands);
        _menu.ItemChosen += OnMenuItemChosen;
        _menu.PinToggled += OnMenuPinToggled;
        _menu.Hidden += () => { _query = string.Empty; _querySelected = false; };
        _keyboardProc = KeyboardProc;
        _mouseProc = MouseProc;
        _keyboardHook = NativeMethods.SetHook(NativeMethods.WH_KEYBOARD_LL, _keyboardProc);
        _mouseHook = NativeMethods.SetHook(NativeMethods.WH_MOUSE_LL, _mouseProc);
        DebugLog.Write($"HOOK installed keyboard={_keyboardHook != IntPtr.Zero} mouse={_mouseHook != IntPtr.Zero}");
    }

    public void Dispose()
    {
        NativeMethods.UnhookWindowsHookEx(_keyboardHook);
        NativeMethods.UnhookWindowsHookEx(_mouseHook);
    }

    private void Later(Action action) => _window.Dispatcher.BeginInvoke(action);

    private IntPtr KeyboardProc(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code >= 0 && wParam is NativeMethods.WM_KEYDOWN or NativeMethods.WM_SYSKEYDOWN)
        {
            var key = Marshal.PtrToStructure<NativeMethods.KBDLLHOOKSTRUCT>(lParam);
            if ((key.flags & NativeMethods.LLKHF_INJECTED) == 0 && OnKeyDown(key.vkCode, key.scanCode)) return 1;
        }
        return NativeMethods.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
    }

    /// <summary>
    /// Returns whether the key is swallowed: the key awaited by a rebind and the two hotkeys are.
    /// </summary>
    private bool OnKeyDown(uint vk, uint scanCode)
    {
        if (_rebinding)
        {
            _rebinding = false;
            DebugLog.Write($"HOOK rebind key 0x{vk:X2}");
            Later(() => { if (vk == NativeMethods.VK_ESCAPE) _main.CancelRebind(); else _main.CaptureHotkey(vk); });
            return true;
        }
        var settings = _main.Settings;
        if (settings is null) return false;
        if (vk == settings.OpenHotkeyVk)
        {
            DebugLog.Write("HOOK open hotkey");
            Later(ToggleOverlay);
            return true;
        }
        if (settings.AdminHotkeyVk != 0 && vk == settings.AdminHotkeyVk)
        {
            DebugLog.Write("HOOK admin hotkey");
            Later(() => ShowOverlay(OverlayMode.Admin));
            return true;
        }
        // Expansion and the menu act only on other programs' windows, with the overlay hidden.
        if (_window.IsVisible || NativeMethods.IsOwnWindowForeground()) return false;
        var foreground = NativeMethods.GetForegroundWindow();
        if (foreground != _foreground) { _foreground = foreground; _matcher.Reset(); }
        if (_menu.IsVisible) OnMenuKey(vk, scanCode);
        else if (_main.TextExpansionEnabled) OnExpansionKey(vk, scanCode);
        return false;
    }

    private void OnExpansionKey(uint vk, uint scanCode)
    {
        if (vk == NativeMethods.VK_BACK) { _matcher.Back(); return; }
        if (vk is NativeMethods.VK_RETURN or NativeMethods.VK_ESCAPE) { _matcher.Reset(); return; }
        if (NativeMethods.TranslateKey(vk, scanCode) is not { } c || _matcher.Feed(c) is not { } node) return;
        var erase = node.Shortcut!.Trim().Length;
        DebugLog.Write($"HOOK expand {node.Shortcut} -> {node.Name}");
        Later(() => _ = _sender.SendItemAsync(node, erase, enter: false));
    }

    /// <summary>
    /// While the favourites menu is open, what is typed makes its query: Escape closes it,
    /// Backspace shortens the query, Ctrl+A marks it selected, and a character typed over a
    /// selected query starts it anew.
    /// </summary>
    private void OnMenuKey(uint vk, uint scanCode)
    {
        if (vk == NativeMethods.VK_ESCAPE) { Later(_menu.HideMenu); return; }
        if (vk == NativeMethods.VK_BACK)
            _query = _querySelected || _query.Length == 0 ? string.Empty : _query[..^1];
        else if (vk == NativeMethods.VK_A && NativeMethods.IsKeyDown(NativeMethods.VK_CONTROL))
        {
            _querySelected = _query.Length > 0;
            Later(ShowMenuResults);
            return;
        }
        else if (NativeMethods.TranslateKey(vk, scanCode) is { } c)
            _query = (_querySelected ? string.Empty : _query) + c;
        else return;
        _querySelected = false;
        Later(ShowMenuResults);
    }

    private IntPtr MouseProc(int code, IntPtr wParam, IntPtr lParam)
    {
        if (code >= 0 && wParam is NativeMethods.WM_LBUTTONDOWN or NativeMethods.WM_RBUTTONDOWN or NativeMethods.WM_MBUTTONDOWN)
        {
            var info = Marshal.PtrToStructure<NativeMethods.MSLLHOOKSTRUCT>(lParam);
            if ((info.flags & NativeMethods.LLMHF_INJECTED) == 0) OnButtonDown(wParam == NativeMethods.WM_RBUTTONDOWN, info.x, info.y);
        }
        return NativeMethods.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
    }

    /// <summary>
    /// A click ends the word being typed and closes the favourites menu when it falls outside it;
    /// a right click, with the menu on and the overlay hidden, opens the menu at the cursor.
    /// </summary>
    private void OnButtonDown(bool right, int x, int y)
    {
        _matcher.Reset();
        Later(() =>
        {
            if (_menu.IsVisible)
            {
                if (_menu.ContainsPhysicalPoint(x, y)) return;
                _menu.HideMenu();
            }
            if (!right || !_main.FavoritesMenuEnabled || _window.IsVisible) return;
            DebugLog.Write($"HOOK favourites menu at {x},{y}");
            _menu.ShowAt(MenuFavorites(), x, y);
        });
    }

    private static List<OverlayItem> ToItems(IEnumerable<SearchResult> results) =>
        results.Select(r => new OverlayItem { Node = r.Node, SubLabel = r.Path }).ToList();

    private List<OverlayItem> MenuFavorites() => ToItems(_search.MenuFavorites(_main.FavoritesMenuCount, _main.FavoritesMenuUsageSort));

    /// <summary>
    /// The favourites while the query is empty, else the answers and commands that it finds.
    /// </summary>
    private void ShowMenuResults()
    {
        var items = _query.Length == 0 ? MenuFavorites()
            : ToItems(_search.Search(_query, strictAnswersOnly: true, limit: _main.FavoritesMenuCount, out _));
        _menu.SetResults(items, _query, _querySelected);
    }

    /// <summary>
    /// The item is typed in place of the query, or over it when it is selected, and counted as used.
    /// </summary>
    private void OnMenuItemChosen(OverlayItem item)
    {
        var erase = _querySelected ? 0 : _query.Length;
        item.Node.UseCount++;
        _data.Save(autoFill: false);
        _ = _sender.SendItemAsync(item.Node, erase, _main.RmbAutoSend);
    }

    private void OnMenuPinToggled(OverlayItem item)
    {
        item.Node.IsFavorite = !item.Node.IsFavorite;
        _data.Save(autoFill: false);
        ShowMenuResults();
    }

    /// <summary>
    /// The open hotkey hides the overlay when shown, else shows it at the launcher's root menu.
    /// </summary>
    private void ToggleOverlay()
    {
        if (_window.IsVisible) { _window.Hide(); return; }
        _main.ResetToRoot();
        ShowOverlay(OverlayMode.Launcher);
    }

    private void ShowOverlay(OverlayMode mode)
    {
        _menu.HideMenu();
        _main.Mode = mode;
        _window.ShowOverlay();
    }
}
