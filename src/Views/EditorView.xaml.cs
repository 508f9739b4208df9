/*
 * Code-behind that passes selections from the tree and from the search list to the EditorViewModel
 * held in DataContext. Each handler does nothing when DataContext is not that view model.
 */
using System.Windows;
using System.Windows.Controls;
using MajesticHelper.ViewModels;

namespace MajesticHelper.Views;

public partial class EditorView : UserControl
{
    public EditorView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when DataContext is unset or of another type, which is why each handler checks it
    /// before use.
    /// </summary>
    private EditorViewModel? Vm => DataContext as EditorViewModel;

    private void Tree_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        if (e.NewValue is NodeViewModel node && Vm is not null)
        {
            Vm.SelectedNode = node;
        }
    }

    private void SearchList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (SearchList.SelectedItem is EditorSearchRow row && Vm is not null)
        {
            // Clear the selection so the same row can be picked again later.
            SearchList.SelectedItem = null;
            // Runs after the selection is cleared, so this handler is re-entered with a null
            // SelectedItem, which the type check ignores.
            Vm.SelectFromSearch(row);
        }
    }
}
