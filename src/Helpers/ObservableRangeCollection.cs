using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace MajesticHelper.Helpers;

/// <summary>
/// An ObservableCollection whose items can be swapped all at once.
/// </summary>
public sealed class ObservableRangeCollection<T> : ObservableCollection<T>
{
    /// <summary>
    /// Replaces every item and raises a single Reset notification instead of one per item.
    /// </summary>
    public void ReplaceAll(IEnumerable<T> items)
    {
        Items.Clear();
        foreach (var item in items) Items.Add(item);
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
        OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
    }
}
