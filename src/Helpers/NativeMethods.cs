using System.Runtime.InteropServices;

namespace MajesticHelper.Helpers;

/// <summary>
/// Win32 declarations.
/// </summary>
internal static class NativeMethods
{
    private const int GWL_EXSTYLE = -20;
    private const int WS_EX_TOOLWINDOW = 0x00000080;
    private const int WS_EX_NOACTIVATE = 0x08000000;

    [DllImport("user32.dll")]
    private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

    [DllImport("user32.dll")]
    private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

    /// <summary>
    /// Adds WS_EX_NOACTIVATE and WS_EX_TOOLWINDOW: the window takes no focus when clicked or shown
    /// and stays out of the taskbar and Alt+Tab.
    /// </summary>
    public static void MakeNoActivateToolWindow(IntPtr hwnd) =>
        SetWindowLong(hwnd, GWL_EXSTYLE, GetWindowLong(hwnd, GWL_EXSTYLE) | WS_EX_NOACTIVATE | WS_EX_TOOLWINDOW);

    public const int WH_KEYBOARD_LL = 13;
    public const int WH_MOUSE_LL = 14;
    public const int WM_KEYDOWN = 0x0100;
    public const int WM_SYSKEYDOWN = 0x0104;
    public const int WM_LBUTTONDOWN = 0x0201;
    public const int WM_RBUTTONDOWN = 0x0204;
    public const int WM_MBUTTONDOWN = 0x0207;
    /// <summary>The flags of a key event and of a button event that SendInput made.</summary>
    public const uint LLKHF_INJECTED = 0x10, LLMHF_INJECTED = 0x01;
    public const ushort VK_BACK = 0x08, VK_RETURN = 0x0D, VK_SHIFT = 0x10, VK_CONTROL = 0x11, VK_MENU = 0x12,
        VK_CAPITAL = 0x14, VK_ESCAPE = 0x1B, VK_LEFT = 0x25, VK_A = 0x41, VK_V = 0x56;
    private const uint INPUT_KEYBOARD = 1, KEYEVENTF_KEYUP = 0x2, KEYEVENTF_UNICODE = 0x4;

    public delegate IntPtr HookProc(int code, IntPtr wParam, IntPtr lParam);

    [StructLayout(LayoutKind.Sequential)]
    public struct KBDLLHOOKSTRUCT { public uint vkCode, scanCode, flags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    public struct MSLLHOOKSTRUCT { public int x, y; public uint mouseData, flags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    private struct MOUSEINPUT { public int dx, dy; public uint mouseData, dwFlags, time; public IntPtr dwExtraInfo; }

    [StructLayout(LayoutKind.Sequential)]
    private struct KEYBDINPUT { public ushort wVk, wScan; public uint dwFlags, time; public IntPtr dwExtraInfo; }

    /// <summary>The union of INPUT holds MOUSEINPUT too, so that its size is what SendInput expects.</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion { [FieldOffset(0)] public MOUSEINPUT mi; [FieldOffset(0)] public KEYBDINPUT ki; }

    [StructLayout(LayoutKind.Sequential)]
    private struct INPUT { public uint type; public InputUnion u; }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hMod, uint dwThreadId);

    [DllImport("user32.dll")]
    public static extern bool UnhookWindowsHookEx(IntPtr hhk);

    [DllImport("user32.dll")]
    public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string? lpModuleName);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);

    [DllImport("user32.dll")]
    public static extern IntPtr GetForegroundWindow();

    [DllImport("user32.dll")]
    private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

    [DllImport("user32.dll")]
    private static extern IntPtr GetKeyboardLayout(uint idThread);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, char[] pwszBuff, int cchBuff, uint wFlags, IntPtr dwhkl);

    [DllImport("user32.dll")]
    private static extern short GetAsyncKeyState(int vKey);

    [DllImport("user32.dll")]
    private static extern short GetKeyState(int nVirtKey);

    /// <summary>
    /// Installs a global low-level hook (WH_KEYBOARD_LL or WH_MOUSE_LL) on this thread's message loop.
    /// </summary>
    public static IntPtr SetHook(int idHook, HookProc proc) => SetWindowsHookEx(idHook, proc, GetModuleHandle(null), 0);

    public static bool IsKeyDown(int vk) => GetAsyncKeyState(vk) < 0;

    /// <summary>
    /// True while a window of this program has the keyboard.
    /// </summary>
    public static bool IsOwnWindowForeground()
    {
        GetWindowThreadProcessId(GetForegroundWindow(), out var pid);
        return pid == Environment.ProcessId;
    }

    /// <summary>
    /// The character the key gives under the keyboard layout of the foreground window with the
    /// Shift, Ctrl, Alt and Caps Lock state of now; null for a key that gives no printable one.
    /// </summary>
    public static char? TranslateKey(uint vk, uint scanCode)
    {
        var state = new byte[256];
        foreach (var key in new[] { VK_SHIFT, VK_CONTROL, VK_MENU }) if (IsKeyDown(key)) state[key] = 0x80;
        state[VK_CAPITAL] = (byte)(GetKeyState(VK_CAPITAL) & 1);
        var layout = GetKeyboardLayout(GetWindowThreadProcessId(GetForegroundWindow(), out _));
        var buffer = new char[4];
        // Flag 4 leaves the keyboard state, dead keys included, as it was.
        return ToUnicodeEx(vk, scanCode, state, buffer, buffer.Length, 4, layout) == 1 && !char.IsControl(buffer[0]) ? buffer[0] : null;
    }

    /// <summary>Presses (or releases) a key.</summary>
    public static void SendKey(ushort vk, bool up = false) => Send(new KEYBDINPUT { wVk = vk, dwFlags = up ? KEYEVENTF_KEYUP : 0 });

    /// <summary>Types one character as a Unicode key event, whatever the keyboard layout.</summary>
    public static void SendChar(char c) =>
        Send(new KEYBDINPUT { wScan = c, dwFlags = KEYEVENTF_UNICODE }, new KEYBDINPUT { wScan = c, dwFlags = KEYEVENTF_UNICODE | KEYEVENTF_KEYUP });

    private static void Send(params KEYBDINPUT[] keys)
    {
        var inputs = keys.Select(k => new INPUT { type = INPUT_KEYBOARD, u = new InputUnion { ki = k } }).ToArray();
        SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>());
    }
}
