using MajesticHelper.Helpers;
using MajesticHelper.Models;

namespace MajesticHelper.ViewModels;

/// <summary>
/// A row of the launcher's list, of the preview's children and of the favourites menu.
/// </summary>
public sealed class OverlayItem
{
    public required MenuNode Node { get; init; }
    /// <summary>
    /// Where a search result or a favourite stands, when it is shown outside its category.
    /// </summary>
    public string? SubLabel { get; init; }

    public string Icon => NodeIcons.For(Node);

    /// <summary>
    /// The sub-label when set, else for a category how many entries it shows, else nothing.
    /// </summary>
    public string Secondary => !string.IsNullOrEmpty(SubLabel) ? SubLabel
        : Node.IsCategory ? $"{Node.Children.Count(c => !c.HideFromMenu)} элем." : string.Empty;

    public string Punishment => Node.Punishment?.Trim() ?? string.Empty;
    public bool HasPunishment => Punishment.Length > 0;
    public string Shortcut => Node.Shortcut?.Trim() ?? string.Empty;
    public bool HasShortcut => Shortcut.Length > 0;
    public bool IsLeaf => Node.IsLeaf;
    public bool IsFavorite => Node.IsFavorite;

    /// <summary>
    /// The favourites menu shows the item itself, so its text is the icon and the name.
    /// </summary>
    public override string ToString() => $"{Icon}  {Node.Name}";
}
