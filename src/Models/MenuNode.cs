using System.Text.Json.Serialization;

namespace MajesticHelper.Models;

public enum NodeKind { Category, Answer, Hint, Command, Banword }

/// <summary>
/// One entry of the menu: a category holding children, or a leaf with text.
/// </summary>
public sealed class MenuNode
{
    public NodeKind Kind { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Text { get; set; }
    public string? Icon { get; set; }
    public string? Shortcut { get; set; }
    public string? Punishment { get; set; }
    public string? Tags { get; set; }
    public bool IsFavorite { get; set; }
    public bool HideFromMenu { get; set; }
    /// <summary>
    /// How many times the item has been chosen in the favourites menu.
    /// </summary>
    public int UseCount { get; set; }
    public List<MenuNode> Children { get; set; } = new();

    [JsonIgnore] public bool IsCategory => Kind == NodeKind.Category;
    [JsonIgnore] public bool IsAnswer => Kind == NodeKind.Answer;
    [JsonIgnore] public bool IsHint => Kind == NodeKind.Hint;
    [JsonIgnore] public bool IsCommand => Kind == NodeKind.Command;
    [JsonIgnore] public bool IsBanword => Kind == NodeKind.Banword;
    [JsonIgnore] public bool IsLeaf => !IsCategory;

    /// <summary>
    /// Answers and commands: the kinds that are copied and typed from a shortcut.
    /// </summary>
    [JsonIgnore] public bool IsExpandable => IsAnswer || IsCommand;
}
