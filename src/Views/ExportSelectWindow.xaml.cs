/*
 * Dialog that lists top-level menu nodes, each with a checkbox, all checked at the start, so the
 * user can pick what to export. The constructor wraps each root in an ExportRootItem and
 * subscribes to its changes, so the count label and the Export button follow every toggle. After
 * the dialog returns true, the caller reads SelectedRoots or AllSelected. ExportRootItem also
 * builds a subtitle from the leaf count of a category.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using MajesticHelper.Helpers;
using MajesticHelper.Models;
using MajesticHelper.ViewModels;

namespace MajesticHelper.Views;

/// <summary>
/// Выбор, что экспортировать. Список показывает только <b>верхний уровень</b>: отдельные ярлыки
/// и корневые категории — так папка выбирается целиком, со всем содержимым.
/// </summary>
public partial class ExportSelectWindow : Window
{
    /// <summary>
    /// Builds a new list on each read, keeping the order in which the roots were passed in.
    /// </summary>
    public IReadOnlyList<MenuNode> SelectedRoots =>
        _items.Where(i => i.IsChecked).Select(i => i.Node).ToList();

    public bool AllSelected => _items.All(i => i.IsChecked);

    private readonly ObservableCollection<ExportRootItem> _items = new();

    public ExportSelectWindow(IEnumerable<MenuNode> roots)
    {
        InitializeComponent();
        foreach (var root in roots)
        {
            var item = new ExportRootItem(root);
            // Any property change on the item, not only IsChecked, triggers a recount.
            item.PropertyChanged += (_, _) => UpdateCount();
            _items.Add(item);
        }
        RootList.ItemsSource = _items;
        // Needed once here, because no item has raised a change yet and the label and button would
        // otherwise keep their initial XAML state.
        UpdateCount();
    }

    private void UpdateCount()
    {
        var selected = _items.Count(i => i.IsChecked);
        CountText.Text = $"Выбрано: {selected} из {_items.Count}";
        // With zero checked, Export is disabled.
        ExportBtn.IsEnabled = selected > 0;
    }

    private void SelectAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in _items) item.IsChecked = true;
    }

    private void ClearAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (var item in _items) item.IsChecked = false;
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        // Repeats the button rule, so an empty selection never ends the dialog with true.
        if (_items.All(i => !i.IsChecked)) return;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Starts a window drag on a left press anywhere except inside a TextBox, where the press
        // is left to the box.
        if (e.ChangedButton == MouseButton.Left
            && e.ButtonState == MouseButtonState.Pressed
            && e.OriginalSource is not System.Windows.Controls.TextBox)
        {
            DragMove();
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape ends the dialog with false, the same result as Cancel.
        if (e.Key == Key.Escape) { DialogResult = false; Close(); }
        base.OnKeyDown(e);
    }
}

/// <summary>Строка списка экспорта: корневая запись + состояние «включить в файл».</summary>
public sealed class ExportRootItem : ObservableObject
{
    public MenuNode Node { get; }

    /// <summary>
    /// A blank or whitespace-only name is shown with a placeholder label.
    /// </summary>
    public string Name => string.IsNullOrWhiteSpace(Node.Name) ? "(без названия)" : Node.Name;

    /// <summary>Маленькая иконка слева — по типу узла, той же логикой, что и в дереве.</summary>
    public string Icon => NodeIcons.For(Node);

    /// <summary>Подпись справа: что за запись и сколько внутри — чтобы не экспортировать вслепую.</summary>
    public string Sub { get; }

    private bool _isChecked = true;
    public bool IsChecked
    {
        get => _isChecked;
        set => SetProperty(ref _isChecked, value);
    }

    public ExportRootItem(MenuNode node)
    {
        Node = node;
        // For a category, shows the leaf count and the direct child count: two subcategories
        // holding 3 and 4 leaves give "7 элем. · 2 в категории".
        Sub = node.IsCategory
            ? $"{CountLeaves(node)} элем. · {node.Children.Count} в категории"
            : "отдельный элемент";
    }

    /// <summary>
    /// Recursive count in which a non-category node is 1 and an empty category is 0.
    /// </summary>
    private static int CountLeaves(MenuNode node)
    {
        if (!node.IsCategory) return 1;
        var n = 0;
        foreach (var c in node.Children) n += CountLeaves(c);
        return n;
    }
}
