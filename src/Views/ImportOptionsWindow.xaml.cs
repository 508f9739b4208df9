/*
 * Modal dialog asking whether an import merges, replaces or is cancelled, showing a summary passed
 * in by the caller. Every button and Escape go through Finish, which records Choice and sets
 * DialogResult to true only for Merge or Replace. If the window is closed some other way, Choice
 * stays Cancel. MakeBackup is true only when the checkbox is checked, so an indeterminate box
 * counts as false.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MajesticHelper.Views;

/// <summary>
/// Спрашивает, как вливать файл: слить, заменить или отменить. Escape равносилен «Отмена».
/// </summary>
public partial class ImportOptionsWindow : Window
{
    public ImportChoice Choice { get; private set; } = ImportChoice.Cancel;

    public bool MakeBackup => BackupCheck.IsChecked == true;

    public ImportOptionsWindow(string summary)
    {
        InitializeComponent();
        SummaryText.Text = summary;
    }

    private void Merge_Click(object sender, RoutedEventArgs e) => Finish(ImportChoice.Merge);

    private void Replace_Click(object sender, RoutedEventArgs e) => Finish(ImportChoice.Replace);

    private void Cancel_Click(object sender, RoutedEventArgs e) => Finish(ImportChoice.Cancel);

    private void Finish(ImportChoice choice)
    {
        Choice = choice;
        // Cancel yields false, so a caller testing the ShowDialog result alone never acts on a
        // cancelled import.
        DialogResult = choice != ImportChoice.Cancel;
        Close();
    }

    private void Window_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left
            && e.ButtonState == MouseButtonState.Pressed
            && e.OriginalSource is not TextBox)
        {
            DragMove();
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Escape takes the same path as the Cancel button.
        if (e.Key == Key.Escape) Finish(ImportChoice.Cancel);
        base.OnKeyDown(e);
    }
}

/// <summary>
/// Cancel is listed first, so it is the enum's default value.
/// </summary>
public enum ImportChoice { Cancel, Merge, Replace }
