/*
 * Hosts the overlay window and routes its input to the main and editor view models. The
 * constructor sets the two data contexts and subscribes to mode and visibility changes, so editor
 * edits are flushed whenever the editor is left or the window hides. It also answers the editor's
 * export, import and open-folder requests with dialogs. Key handlers drive the launcher list, and
 * a left press on anything but a text box drags the window.
 */
using System.Diagnostics;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using MajesticHelper.Models;
using MajesticHelper.Services;
using MajesticHelper.ViewModels;
using Microsoft.Win32;

namespace MajesticHelper.Views;

/// <summary>
/// The overlay: the launcher, the admin list, the editor and the settings. Closing it ends the
/// program; Escape only hides it.
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainViewModel _main;
    private readonly EditorViewModel _editor;
    private readonly DataService _data;

    public MainWindow(MainViewModel main, EditorViewModel editor, DataService data)
    {
        InitializeComponent();
        _main = main;
        _editor = editor;
        _data = data;
        DataContext = main;
        Editor.DataContext = editor;
        // Pending editor edits are written when the editor is left and when the overlay hides; the
        // launcher is rebuilt from the document, which the editor may have changed.
        main.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != nameof(MainViewModel.Mode)) return;
            if (!main.IsEditorMode) editor.FlushSave();
            if (main.IsLauncher) main.ResetToRoot();
        };
        IsVisibleChanged += (_, _) => { if (!IsVisible) editor.FlushSave(); };
        editor.RequestExport += Export;
        editor.RequestImport += Import;
        editor.RequestOpenFolder += () =>
        {
            Directory.CreateDirectory(data.Folder);
            // The folder is created first so Explorer always has a path to open, and the quotes
            // keep a path with spaces as one argument.
            Process.Start(new ProcessStartInfo("explorer.exe", $"\"{data.Folder}\""));
        };
    }

    /// <summary>
    /// Shows the overlay and gives it the keyboard, in the launcher on its search box.
    /// </summary>
    public void ShowOverlay()
    {
        Show();
        Activate();
        if (_main.IsLauncher) Keyboard.Focus(SearchBox);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        Hide();
        // Marking the key handled keeps Escape from reaching the focused control.
        e.Handled = true;
    }

    /// <summary>
    /// Up and Down move the focused item, Enter runs it, Backspace in an empty search goes back.
    /// </summary>
    private void Launcher_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Up or Key.Down when _main.Items.Count > 0:
                // With no focused item the index is -1, so Down picks the first item and Up clamps
                // to 0. With 3 items and index 2, Down gives Clamp(3, 0, 2) = 2 and stays on the
                // last item. On an empty list the guard fails and the keys go unhandled.
                var index = _main.FocusedItem is { } focused ? _main.Items.IndexOf(focused) : -1;
                _main.FocusedItem = _main.Items[Math.Clamp(index + (e.Key == Key.Down ? 1 : -1), 0, _main.Items.Count - 1)];
                ItemsList.ScrollIntoView(_main.FocusedItem);
                break;
            case Key.Enter:
                _main.ActivateFocusedCommand.Execute(null);
                break;
            // Backspace goes back only in an empty search, so in a non-empty search it still
            // deletes a character in the box.
            case Key.Back when _main.SearchText.Length == 0 && _main.BackCommand.CanExecute(null):
                _main.BackCommand.Execute(null);
                break;
            default:
                // Other keys return before Handled is set, so typing still reaches the search box.
                return;
        }
        e.Handled = true;
    }

    private void ItemsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        // The clicked element's DataContext identifies the item, and a click outside any item
        // carries no OverlayItem and does nothing.
        if ((e.OriginalSource as FrameworkElement)?.DataContext is OverlayItem item) _main.ActivateCommand.Execute(item);
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        // Skipping text boxes keeps text selection by mouse working. DragMove needs the left
        // button held down, which is why the state is checked.
        if (e.ChangedButton == MouseButton.Left
            && e.ButtonState == MouseButtonState.Pressed
            && e.OriginalSource is not System.Windows.Controls.TextBox)
        {
            DragMove();
        }
    }

    private void Export()
    {
        var select = new ExportSelectWindow(_data.Document.Roots) { Owner = this };
        if (select.ShowDialog() != true) return;
        var dialog = new SaveFileDialog { Filter = "JSON (*.json)|*.json", FileName = "export.json" };
        if (dialog.ShowDialog(this) != true) return;
        // Passing null exports every root; otherwise only the chosen roots are exported.
        _editor.DoExport(dialog.FileName, select.AllSelected ? null : select.SelectedRoots);
    }

    private void Import()
    {
        var dialog = new OpenFileDialog { Filter = "JSON (*.json)|*.json" };
        if (dialog.ShowDialog(this) != true) return;
        MenuDocument doc;
        // Only read and parse failures are caught and shown; any other exception propagates.
        try { doc = _editor.LoadImportFile(dialog.FileName); }
        catch (Exception ex) when (ex is IOException or JsonException)
        {
            MessageBox.Show(this, "Не удалось прочитать файл: " + ex.Message, "Импорт");
            return;
        }
        var options = new ImportOptionsWindow($"Файл «{Path.GetFileName(dialog.FileName)}»: записей верхнего уровня — {doc.Roots.Count}, элементов всего — {CountNodes(doc.Roots)}.") { Owner = this };
        if (options.ShowDialog() != true) return;
        // The backup is taken before a merge or a replace changes the document.
        if (options.MakeBackup) _data.CreateBackup();
        if (options.Choice == ImportChoice.Merge) _editor.ImportMerge(doc);
        else _editor.ImportReplace(doc);
    }

    /// <summary>
    /// Counts nodes at every depth: a root with two children, one of which has a child of its own,
    /// gives 4.
    /// </summary>
    private static int CountNodes(List<MenuNode> nodes) => nodes.Sum(n => 1 + CountNodes(n.Children));
}
