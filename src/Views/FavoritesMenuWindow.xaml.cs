/*
 * A reused popup that lists overlay items near a screen point given in physical pixels. ShowAt and
 * SetResults set the items and the header, then defer Reposition until after layout so the real
 * size is known. ShowAt first shows the window far off-screen so it never flashes at the old spot.
 * An 8-second timer hides the menu unless a later call restarts it. An item click raises
 * ItemChosen and hides the menu, a pin click raises only PinToggled, every hide from the visible
 * state raises Hidden, and a close request is turned into a hide.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using MajesticHelper.Helpers;
using MajesticHelper.Services;
using MajesticHelper.ViewModels;

namespace MajesticHelper.Views;

/// <summary>Выпадающее окно избранного; не забирает фокус.</summary>
public partial class FavoritesMenuWindow : Window
{
    /// <summary>Нажатие на запись.</summary>
    public event Action<OverlayItem>? ItemChosen;
    /// <summary>Нажатие на кнопку-булавку у записи.</summary>
    public event Action<OverlayItem>? PinToggled;

    /// <summary>
    /// Restarted by ShowAt and SetResults; its Tick hides the menu, so 8 seconds with no new call
    /// closes it.
    /// </summary>
    private readonly DispatcherTimer _autoClose;
    /// <summary>
    /// Anchor in physical pixels, kept in fields because Reposition runs later, after layout.
    /// </summary>
    private int _physX, _physY;

    /// <summary>Меню скрыто.</summary>
    public event Action? Hidden;

    public FavoritesMenuWindow()
    {
        InitializeComponent();

        _autoClose = new DispatcherTimer { Interval = TimeSpan.FromSeconds(8) };
        _autoClose.Tick += (_, _) => HideMenu();
    }

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The window handle exists only from this point on, so the native style change is made
        // here and not in the constructor.
        NativeMethods.MakeNoActivateToolWindow(new WindowInteropHelper(this).Handle);
    }

    /// <summary>Показывает меню над точкой (координаты в физических пикселях).</summary>
    public void ShowAt(IReadOnlyList<OverlayItem> items, int physX, int physY)
    {
        _physX = physX;
        _physY = physY;

        RenderHeader(string.Empty, false);
        ItemsHost.ItemsSource = items;
        ResultsScroll.ScrollToTop();

        Left = -10000; // скрыто за экраном, пока не посчитан размер под DPI
        Top = -10000;
        Show();
        // Loaded priority runs after layout, so ActualWidth and ActualHeight already reflect the
        // new items.
        Dispatcher.BeginInvoke(Reposition, DispatcherPriority.Loaded);

        // Stop then Start resets the countdown to the full interval.
        _autoClose.Stop();
        _autoClose.Start();
        DebugLog.Write($"MENU ShowAt -> IsVisible={IsVisible}");
    }

    /// <summary>
    /// Обновляет результаты поиска и заголовок, не закрывая меню, и заново выставляет его позицию.
    /// </summary>
    public void SetResults(IReadOnlyList<OverlayItem> items, string query, bool selected)
    {
        RenderHeader(query, selected);
        ItemsHost.ItemsSource = items;
        ResultsScroll.ScrollToTop();
        Dispatcher.BeginInvoke(Reposition, DispatcherPriority.Loaded);
        _autoClose.Stop();
        _autoClose.Start(); // поиск — тоже активность: гасить посреди набора нельзя
    }

    private void RenderHeader(string query, bool selected)
    {
        // The header is rebuilt from scratch on each call.
        HeaderText.Inlines.Clear();

        if (string.IsNullOrEmpty(query))
        {
            HeaderText.Inlines.Add(new Run("Избранное"));
            return;
        }

        // Theme brushes are looked up at run time, with fixed fallbacks when a resource is not
        // found.
        var muted = TryFindResource("B.TextMuted") as Brush ?? Brushes.Gray;
        var accent = TryFindResource("B.Accent") as Brush ?? Brushes.DodgerBlue;
        var primary = TryFindResource("B.TextPrimary") as Brush ?? Brushes.White;
        HeaderText.Inlines.Add(new Run("Поиск: ") { Foreground = muted });
        var term = new Run(query);
        // A selected query is drawn as white text on the accent brush, otherwise in the primary
        // text brush.
        if (selected)
        {
            term.Background = accent;
            term.Foreground = Brushes.White;
        }
        else
        {
            term.Foreground = primary;
        }
        HeaderText.Inlines.Add(term);
    }

    private void Reposition()
    {
        var src = PresentationSource.FromVisual(this);
        // With no presentation source there is no DPI transform, so the position is left
        // unchanged.
        if (src == null) return;
        // M11 and M22 scale WPF units to device pixels: at 150% scaling they are 1.5, so a
        // physical x of 900 becomes 600.
        double dpiX = src.CompositionTarget!.TransformToDevice.M11;
        double dpiY = src.CompositionTarget.TransformToDevice.M22;

        // Якорь — точка показа, переведённая в единицы WPF.
        double anchorX = _physX / dpiX;
        double anchorY = _physY / dpiY;

        double w = ActualWidth, h = ActualHeight;
        double vLeft = SystemParameters.VirtualScreenLeft;
        double vTop = SystemParameters.VirtualScreenTop;
        double vW = SystemParameters.VirtualScreenWidth;
        double vH = SystemParameters.VirtualScreenHeight;

        // Opens rightward from the anchor and flips left when it would pass the right edge: anchor
        // 1800, width 300 and a right edge of 1920 give a left of 1500.
        double left = anchorX;                       // левый край — у точки якоря
        if (left + w > vLeft + vW) left = anchorX - w;

        // Sits above the point with a gap of 2 units and drops below it only when the top would
        // pass the screen top.
        double top = anchorY - h - 2;                // рост вверх, над точкой
        if (top < vTop) top = anchorY + 2;           // если не влезло — под точкой

        // The final clamp keeps the whole window inside the virtual screen bounds.
        Left = Math.Clamp(left, vLeft, vLeft + vW - w);
        Top = Math.Clamp(top, vTop, vTop + vH - h);
        DebugLog.Write($"MENU pos Left={Left:0} Top={Top:0} W={w:0} H={h:0} visible={IsVisible} topmost={Topmost}");
    }

    /// <summary>Попадает ли физическая точка внутрь видимого меню.</summary>
    public bool ContainsPhysicalPoint(int px, int py)
    {
        if (!IsVisible) return false;
        var src = PresentationSource.FromVisual(this);
        if (src == null) return false;
        var m = src.CompositionTarget!.TransformToDevice;
        // Converts the window bounds back to physical pixels to match the raw point; points on the
        // edges count as inside.
        double left = Left * m.M11, top = Top * m.M22;
        double right = left + ActualWidth * m.M11;
        double bottom = top + ActualHeight * m.M22;
        return px >= left && px <= right && py >= top && py <= bottom;
    }

    private void Item_Click(object sender, RoutedEventArgs e)
    {
        DebugLog.Write("MENU item_click");
        // ItemChosen fires before the menu hides, while the item list is still bound.
        if (sender is Button b && b.DataContext is OverlayItem item) ItemChosen?.Invoke(item);
        HideMenu(); // после нажатия меню всегда закрывается
    }

    private void Pin_Click(object sender, RoutedEventArgs e)
    {
        e.Handled = true; // иначе нажатие булавки срабатывает ещё и как запуск записи
        if (sender is Button b && b.DataContext is OverlayItem item) PinToggled?.Invoke(item);
    }

    public void HideMenu()
    {
        // The early return makes every hide from the visible state raise Hidden exactly once.
        if (!IsVisible) return;
        DebugLog.Write("MENU HideMenu");
        _autoClose.Stop();
        Hide();
        // Drops the bound list until the next ShowAt or SetResults.
        ItemsHost.ItemsSource = null;
        Hidden?.Invoke();
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Окно переиспользуется: вместо закрытия оно только скрывается.
        e.Cancel = true;
        HideMenu();
        base.OnClosing(e);
    }
}
