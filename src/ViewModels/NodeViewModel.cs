/*
 * Wraps a MenuNode for the editor's tree. Child view models are built recursively once, at
 * construction, so later changes to the model's children are not mirrored unless the tree is built
 * again. Property setters write straight into the model and raise change notifications. The kind
 * flags and the icon read the model on every access.
 */
using System.Collections.ObjectModel;
using MajesticHelper.Helpers;
using MajesticHelper.Models;

namespace MajesticHelper.ViewModels;

/// <summary>
/// A node of the editor's tree: passes its fields through to the model it wraps.
/// </summary>
public sealed class NodeViewModel : ObservableObject
{
    public MenuNode Model { get; }
    public NodeViewModel? Parent { get; }
    public ObservableCollection<NodeViewModel> Children { get; } = new();

    public NodeViewModel(MenuNode model, NodeViewModel? parent)
    {
        Model = model;
        Parent = parent;
        // Each child gets this node as Parent, so following Parent leads back to a root whose
        // Parent is null.
        foreach (var child in model.Children) Children.Add(new NodeViewModel(child, this));
    }

    /// <summary>
    /// Expansion and selection are view state only and are not stored in the model.
    /// </summary>
    private bool _isExpanded;
    public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }
    private bool _isSelected;
    public bool IsSelected { get => _isSelected; set => SetProperty(ref _isSelected, value); }

    public string Name { get => Model.Name; set { Model.Name = value; OnPropertyChanged(nameof(Name)); } }
    public string? Text { get => Model.Text; set { Model.Text = value; OnPropertyChanged(nameof(Text)); } }
    public string? Shortcut { get => Model.Shortcut; set { Model.Shortcut = value; OnPropertyChanged(nameof(Shortcut)); } }
    public string? Punishment { get => Model.Punishment; set { Model.Punishment = value; OnPropertyChanged(nameof(Punishment)); } }
    public string? Tags { get => Model.Tags; set { Model.Tags = value; OnPropertyChanged(nameof(Tags)); } }
    public bool IsFavorite { get => Model.IsFavorite; set { Model.IsFavorite = value; OnPropertyChanged(nameof(IsFavorite)); } }

    /// <summary>
    /// The displayed icon follows the icon itself.
    /// </summary>
    public string? Icon { get => Model.Icon; set { Model.Icon = value; OnPropertyChanged(nameof(Icon)); OnPropertyChanged(nameof(DisplayIcon)); } }

    /// <summary>
    /// A change of kind also changes every kind flag and the default icon.
    /// </summary>
    public NodeKind Kind
    {
        get => Model.Kind;
        set
        {
            Model.Kind = value;
            foreach (var name in new[] { nameof(Kind), nameof(IsCategory), nameof(IsAnswer), nameof(IsHint), nameof(IsCommand), nameof(IsBanword), nameof(IsLeaf), nameof(IsExpandable), nameof(DisplayIcon) })
                OnPropertyChanged(name);
        }
    }

    public bool IsCategory => Model.IsCategory;
    public bool IsAnswer => Model.IsAnswer;
    public bool IsHint => Model.IsHint;
    public bool IsCommand => Model.IsCommand;
    public bool IsBanword => Model.IsBanword;
    public bool IsLeaf => Model.IsLeaf;
    public bool IsExpandable => Model.IsExpandable;
    /// <summary>
    /// Computed on every read, so only the notifications raised by the Icon and Kind setters tell
    /// the view to refresh it.
    /// </summary>
    public string DisplayIcon => NodeIcons.For(Model);
}
