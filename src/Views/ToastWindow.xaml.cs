using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using MajesticHelper.Helpers;

namespace MajesticHelper.Views;

/// <summary>
/// A short message at the bottom of the screen that takes no focus, so it stays seen while the
/// overlay hides.
/// </summary>
public partial class ToastWindow : Window
{
    private readonly DispatcherTimer _hide = new() { Interval = TimeSpan.FromSeconds(2) };

    public ToastWindow()
    {
        InitializeComponent();
        _hide.Tick += (_, _) => { _hide.Stop(); Hide(); };
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        NativeMethods.MakeNoActivateToolWindow(new WindowInteropHelper(this).Handle);
    }

    /// <summary>
    /// Shows the text for two seconds; a newer message replaces it and starts the time again.
    /// </summary>
    public void ShowText(string text)
    {
        MessageText.Text = text;
        Show();
        UpdateLayout();
        var area = SystemParameters.WorkArea;
        Left = area.Left + (area.Width - ActualWidth) / 2;
        Top = area.Bottom - ActualHeight - 80;
        _hide.Stop();
        _hide.Start();
    }
}
