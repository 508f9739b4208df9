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
}
