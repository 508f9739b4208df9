/*
 * Backs the menu-tree editor by mirroring the roots of `_data.Document` as `NodeViewModel` trees
 * and exposing selection-driven detail properties, commands and search. Every structural edit
 * changes the view-model collection and the matching model list at the same positions, then saves
 * at once with a backup. Detail-field edits instead restart a 400 ms debounce timer. `_index` maps
 * each `MenuNode` to its current `NodeViewModel`, so that the model nodes returned by
 * `SearchService` can be shown and selected. Export, import and open-folder are raised as events,
 * while the public export and import methods do the work from a given path or document.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MajesticHelper.Helpers;
using MajesticHelper.Models;
using MajesticHelper.Services;

namespace MajesticHelper.ViewModels;

/// <summary>
/// Keeps two parallel structures in step: `Roots` with its `Children` collections for binding, and
/// the `MenuNode` lists in `_data.Document` that get persisted.
/// </summary>
public sealed class EditorViewModel : ObservableObject
{
    private readonly DataService _data;
    private readonly SearchService _search;
    /// <summary>
    /// Created in the constructor, so it ticks on that thread's dispatcher. While it is enabled, a
    /// debounced save is pending.
    /// </summary>
    private readonly DispatcherTimer _saveDebounce;

    public ObservableCollection<NodeViewModel> Roots { get; } = new();
    public ObservableCollection<EditorSearchRow> SearchResults { get; } = new();

    /// <summary>
    /// Maps each model node to the view model currently shown for it. Any place that replaces or
    /// removes a view model must update this map, or search results will point at stale rows.
    /// </summary>
    private readonly Dictionary<MenuNode, NodeViewModel> _index = new();
    private NodeViewModel? _selectedNode;
    private string _searchText = string.Empty;

    public EditorViewModel(DataService data, SearchService search)
    {
        _data = data;
        _search = search;
        _saveDebounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
        // The handler stops the timer first so that one burst of edits produces exactly one save;
        // otherwise the timer would keep firing and saving every 400 ms.
        _saveDebounce.Tick += (_, _) =>
        {
            _saveDebounce.Stop();
            _data.Save(createBackup: true);
        };

        AddCategoryCommand = new RelayCommand(_ => AddNode(NodeKind.Category));
        AddAnswerCommand = new RelayCommand(_ => AddNode(NodeKind.Answer));
        AddHintCommand = new RelayCommand(_ => AddNode(NodeKind.Hint));
        AddCommandCommand = new RelayCommand(_ => AddNode(NodeKind.Command));
        AddBanwordCommand = new RelayCommand(_ => AddNode(NodeKind.Banword));
        // The `CanExecute` predicates mirror the guards inside the handlers. For example, Promote
        // needs a parent and Toggle Favorite needs a leaf.
        DeleteCommand = new RelayCommand(_ => DeleteSelected(), _ => SelectedNode is not null);
        MoveUpCommand = new RelayCommand(_ => Move(TreeOp.Up), _ => SelectedNode is not null);
        MoveDownCommand = new RelayCommand(_ => Move(TreeOp.Down), _ => SelectedNode is not null);
        PromoteCommand = new RelayCommand(_ => Move(TreeOp.Promote), _ => SelectedNode?.Parent is not null);
        DemoteCommand = new RelayCommand(_ => Move(TreeOp.Demote), _ => SelectedNode is not null);
        ToggleFavoriteCommand = new RelayCommand(_ => ToggleFavorite(), _ => SelectedNode?.IsLeaf == true);
        // Only a string parameter is applied as the icon name; any other parameter is ignored.
        SetIconCommand = new RelayCommand(p => { if (p is string name) DetailIcon = name; }, _ => SelectedNode is not null);
        ClearIconCommand = new RelayCommand(_ => DetailIcon = string.Empty, _ => SelectedNode?.Icon is not null);
        SetKindCommand = new RelayCommand(SetKind, CanSetKind);
        ExportCommand = new RelayCommand(_ => RequestExport?.Invoke());
        ImportCommand = new RelayCommand(_ => RequestImport?.Invoke());
        BackupCommand = new RelayCommand(_ => CreateBackup());
        OpenFolderCommand = new RelayCommand(_ => RequestOpenFolder?.Invoke());

        // Builds the tree from the document as it is now, which also leaves nothing selected.
        BuildTree();
    }

    public event Action? RequestExport;
    public event Action? RequestImport;
    public event Action? RequestOpenFolder;
    public event Action<string>? Toast;

    // ---------------------------------------------------------------- commands

    public RelayCommand AddCategoryCommand { get; }
    public RelayCommand AddAnswerCommand { get; }
    public RelayCommand AddHintCommand { get; }
    public RelayCommand AddCommandCommand { get; }
    public RelayCommand AddBanwordCommand { get; }
    public RelayCommand DeleteCommand { get; }
    public RelayCommand MoveUpCommand { get; }
    public RelayCommand MoveDownCommand { get; }
    public RelayCommand PromoteCommand { get; }
    public RelayCommand DemoteCommand { get; }
    public RelayCommand ToggleFavoriteCommand { get; }
    public RelayCommand SetKindCommand { get; }
    public RelayCommand SetIconCommand { get; }
    public RelayCommand ClearIconCommand { get; }
    public RelayCommand ExportCommand { get; }
    public RelayCommand ImportCommand { get; }
    public RelayCommand BackupCommand { get; }
    public RelayCommand OpenFolderCommand { get; }

    // ---------------------------------------------------------------- selection

    public NodeViewModel? SelectedNode
    {
        get => _selectedNode;
        set
        {
            // `SetProperty` reports true only on a real change. Every dependent property reads
            // through `SelectedNode`, so all of them are re-raised here for the detail pane to
            // refresh.
            if (SetProperty(ref _selectedNode, value))
            {
                OnPropertyChanged(nameof(HasSelection));
                OnPropertyChanged(nameof(DetailName));
                OnPropertyChanged(nameof(DetailText));
                OnPropertyChanged(nameof(SelectedIsAnswer));
                OnPropertyChanged(nameof(SelectedIsHint));
                OnPropertyChanged(nameof(SelectedIsCommand));
                OnPropertyChanged(nameof(SelectedIsBanword));
                OnPropertyChanged(nameof(SelectedHasPunishmentField));
                OnPropertyChanged(nameof(SelectedCanFavorite));
                OnPropertyChanged(nameof(SelectedIsExpandable));
                OnPropertyChanged(nameof(SelectedIsLeaf));
                OnPropertyChanged(nameof(SelectedKind));
                OnPropertyChanged(nameof(SelectedKindLabel));
                OnPropertyChanged(nameof(DetailTextLabel));
                OnPropertyChanged(nameof(VariablesHint));
                OnPropertyChanged(nameof(DetailIcon));
                OnPropertyChanged(nameof(DetailDisplayIcon));
                OnPropertyChanged(nameof(DetailShortcut));
                OnPropertyChanged(nameof(DetailPunishment));
                OnPropertyChanged(nameof(DetailTags));
                OnPropertyChanged(nameof(SelectedIsCategory));
                OnPropertyChanged(nameof(DetailHideFromMenu));
            }
        }
    }

    public bool HasSelection => SelectedNode is not null;
    public bool SelectedIsAnswer => SelectedNode?.IsAnswer == true;
    public bool SelectedIsCategory => SelectedNode?.IsCategory == true;
    public bool SelectedIsHint => SelectedNode?.IsHint == true;
    public bool SelectedIsCommand => SelectedNode?.IsCommand == true;
    public bool SelectedIsBanword => SelectedNode?.IsBanword == true;
    public bool SelectedIsExpandable => SelectedNode?.IsExpandable == true;
    public bool SelectedIsLeaf => SelectedNode?.IsLeaf == true;

    // Поле «наказание» показывается и у подсказок, и у банвордов.
    public bool SelectedHasPunishmentField => SelectedIsHint || SelectedIsBanword;

    public bool SelectedCanFavorite => SelectedIsLeaf && !SelectedIsBanword;

    /// <summary>
    /// Falls back to `Category` when nothing is selected.
    /// </summary>
    public NodeKind SelectedKind => SelectedNode?.Kind ?? NodeKind.Category;

    public string SelectedKindLabel => SelectedNode?.Kind switch
    {
        NodeKind.Answer => "Ответ",
        NodeKind.Hint => "Подсказка",
        NodeKind.Command => "Команда",
        NodeKind.Category => "Категория",
        NodeKind.Banword => "Банворд",
        _ => "—"
    };

    public string DetailTextLabel => SelectedNode?.Kind switch
    {
        NodeKind.Hint => "Текст подсказки",
        NodeKind.Command => "Текст команды",
        NodeKind.Banword => "Правило",
        _ => "Текст ответа"
    };

    public string DetailName
    {
        get => SelectedNode?.Name ?? string.Empty;
        set
        {
            // An equal value returns early, so a binding writing back the same text does not queue
            // a save.
            if (SelectedNode is null || SelectedNode.Name == value) return;
            SelectedNode.Name = value;
            QueueSave();
        }
    }

    public string DetailText
    {
        get => SelectedNode?.Text ?? string.Empty;
        set
        {
            if (SelectedNode is null) return;
            // An empty input is stored as null, and the comparison uses that normalized value.
            // Clearing an already empty text therefore compares null with null and queues nothing.
            var text = string.IsNullOrEmpty(value) ? null : value;
            if (SelectedNode.Text == text) return;
            SelectedNode.Text = text;
            // `VariablesHint` is derived from the text, so it must be refreshed on every text
            // change.
            OnPropertyChanged(nameof(VariablesHint));
            QueueSave();
        }
    }

    public string DetailIcon
    {
        get => SelectedNode?.Icon ?? string.Empty;
        set
        {
            if (SelectedNode is null) return;
            // There is no equality check here, so assigning the same icon still queues a save.
            SelectedNode.Icon = value;
            OnPropertyChanged(nameof(DetailIcon));
            OnPropertyChanged(nameof(DetailDisplayIcon));
            QueueSave();
        }
    }

    public string DetailDisplayIcon => SelectedNode?.DisplayIcon ?? string.Empty;

    public string DetailShortcut
    {
        get => SelectedNode?.Shortcut ?? string.Empty;
        set
        {
            // A null shortcut counts as empty. Writing "" to a node whose `Shortcut` is null is
            // therefore a no-op, while any other value is stored as given.
            if (SelectedNode is null || (SelectedNode.Shortcut ?? string.Empty) == value) return;
            SelectedNode.Shortcut = value;
            OnPropertyChanged(nameof(DetailShortcut));
            QueueSave();
        }
    }

    public string DetailPunishment
    {
        get => SelectedNode?.Punishment ?? string.Empty;
        set
        {
            if (SelectedNode is null || (SelectedNode.Punishment ?? string.Empty) == value) return;
            SelectedNode.Punishment = value;
            OnPropertyChanged(nameof(DetailPunishment));
            QueueSave();
        }
    }

    public string DetailTags
    {
        get => SelectedNode?.Tags ?? string.Empty;
        set
        {
            if (SelectedNode is null || (SelectedNode.Tags ?? string.Empty) == value) return;
            // Whitespace-only tags are stored as null. For example, "  " against null compares ""
            // with "  ", passes the guard, and stores null.
            SelectedNode.Tags = string.IsNullOrWhiteSpace(value) ? null : value;
            OnPropertyChanged(nameof(DetailTags));
            QueueSave();
        }
    }

    public bool DetailHideFromMenu
    {
        // Reads and writes `HideFromMenu` directly on the model rather than through a
        // `NodeViewModel` property.
        get => SelectedNode?.Model.HideFromMenu == true;
        set
        {
            if (SelectedNode is null || SelectedNode.Model.HideFromMenu == value) return;
            SelectedNode.Model.HideFromMenu = value;
            OnPropertyChanged(nameof(DetailHideFromMenu));
            QueueSave();
        }
    }

    public IReadOnlyList<string> IconPalette => NodeIcons.Palette;

    public string VariablesHint
    {
        get
        {
            // Each extracted name is shown wrapped in braces and joined with commas; for example,
            // names a and b give "{a}, {b}" after the prefix.
            var variables = VariableService.ExtractVariables(DetailText);
            return variables.Count == 0
                ? "Переменные не используются. Добавьте {имя} в текст, чтобы запрашивать значение."
                : "Переменные: " + string.Join(", ", variables.Select(v => "{" + v + "}"));
        }
    }

    // ------------------------------------------------------------------ search

    public string SearchText
    {
        get => _searchText;
        set
        {
            if (SetProperty(ref _searchText, value))
            {
                RunSearch();
                OnPropertyChanged(nameof(IsSearching));
            }
        }
    }

    /// <summary>
    /// A whitespace-only query counts as not searching, so `RunSearch` clears the results and
    /// stops.
    /// </summary>
    public bool IsSearching => _searchText.Trim().Length > 0;

    // =================================================================== tree

    public void BuildTree()
    {
        // Discards all existing view models and index entries. This runs at construction and after
        // an import replaces or merges into the document.
        Roots.Clear();
        _index.Clear();
        foreach (var node in _data.Document.Roots)
        {
            var vm = new NodeViewModel(node, null);
            IndexRecursively(vm);
            Roots.Add(vm);
        }
        SelectedNode = null;
    }

    private void IndexRecursively(NodeViewModel vm)
    {
        // Registers the node first and then recurses into whatever children the new view model
        // exposes, so every level is in the index.
        _index[vm.Model] = vm;
        foreach (var child in vm.Children) IndexRecursively(child);
    }

    // ------------------------------------------------------------ modifications

    private (ObservableCollection<NodeViewModel> siblings, List<MenuNode> modelSiblings, NodeViewModel? parent) ResolveContainer()
    {
        // Picks where a new node goes. With no selection it goes to the top level, with a selected
        // category it goes inside that category, and with a selected leaf it goes into the leaf's
        // own list, meaning the parent's children or the roots. Both lists are returned so they
        // can be changed together.
        var current = SelectedNode;
        if (current is null)
            return (Roots, _data.Document.Roots, null);
        if (current.IsCategory)
            return (current.Children, current.Model.Children, current);
        // Leaf: add as a sibling right after it
        return current.Parent is null ? (Roots, _data.Document.Roots, null) : (current.Parent.Children, current.Parent.Model.Children, current.Parent);
    }

    private void AddNode(NodeKind kind)
    {
        var (siblings, modelSiblings, parent) = ResolveContainer();
        // A category gets null text, while each leaf kind gets placeholder text.
        var (name, text, toast) = kind switch
        {
            NodeKind.Answer => ("Новый ответ", "Новый текст ответа", "Ответ создан"),
            NodeKind.Hint => ("Новая подсказка", "Новый текст подсказки", "Подсказка создана"),
            NodeKind.Command => ("Новая команда", "/команда |", "Команда создана"),
            NodeKind.Banword => ("Новое слово", "Правило", "Слово добавлено"),
            _ => ("Новая категория", (string?)null, "Категория создана"),
        };

        var model = new MenuNode { Kind = kind, Name = name, Text = text };
        // The model and view-model entries are appended to the ends of their lists in the same
        // step, keeping indexes aligned. `ReorderSibling` and `Demote` rely on this alignment.
        modelSiblings.Add(model);
        var vm = new NodeViewModel(model, parent);
        _index[model] = vm;
        siblings.Add(vm);
        if (parent is not null) parent.IsExpanded = true;
        // Selecting the new node also expands its ancestors so it is visible.
        SelectNode(vm);
        // Structural changes save immediately with a backup instead of going through the debounce.
        _data.Save(createBackup: true);
        Toast?.Invoke(toast);
    }

    private void DeleteSelected()
    {
        var node = SelectedNode;
        if (node is null) return;
        var siblings = node.Parent?.Children ?? Roots;
        var modelSiblings = node.Parent?.Model.Children ?? _data.Document.Roots;
        // The index is captured before removal to choose the next selection. Siblings [A,B,C] with
        // C deleted at index 2 leave a count of 2, and Min(2,1)=1 selects B. Deleting B at index 1
        // gives Min(1,1)=1, which selects C. When no siblings remain, the parent is selected, or
        // nothing if the node was at the top level.
        var index = siblings.IndexOf(node);

        siblings.Remove(node);
        modelSiblings.Remove(node.Model);
        // Removes the whole subtree from the index so search cannot return deleted descendants.
        RemoveFromIndex(node);

        var next = siblings.Count == 0
            ? node.Parent
            : siblings[Math.Min(index, siblings.Count - 1)];
        SelectNode(next);
        _data.Save(createBackup: true);
        Toast?.Invoke("Удалено");
    }

    private void RemoveFromIndex(NodeViewModel vm)
    {
        _index.Remove(vm.Model);
        foreach (var child in vm.Children) RemoveFromIndex(child);
    }

    /// <summary>
    /// Turning any node into a category is always allowed. Other kinds are allowed only when the
    /// node has no children, so a category that holds items never becomes a leaf kind.
    /// </summary>
    private bool CanSetKind(object? parameter)
    {
        if (SelectedNode is null) return false;
        var target = ParseKind(parameter);
        if (target == NodeKind.Category) return true;
        return SelectedNode.Children.Count == 0;
    }

    private void SetKind(object? parameter)
    {
        if (SelectedNode is null) return;
        var newKind = ParseKind(parameter);
        // Repeats the `CanSetKind` check so that a direct call cannot turn a node with children
        // into a leaf kind.
        if (!CanSetKind(parameter)) { Toast?.Invoke("У категории есть вложенные элементы"); return; }
        // Placeholder text is filled in only for leaf kinds whose text is empty, so existing text
        // is kept across kind changes.
        if (newKind != NodeKind.Category && string.IsNullOrEmpty(SelectedNode.Text))
        {
            SelectedNode.Text = newKind switch
            {
                NodeKind.Hint => "Новый текст подсказки",
                NodeKind.Command => "/команда |",
                NodeKind.Banword => "Правило",
                _ => "Новый текст ответа",
            };
        }
        SelectedNode.Kind = newKind;
        // Every property derived from the kind or text is re-raised. `DetailName` is not, because
        // the name does not change.
        OnPropertyChanged(nameof(SelectedKind));
        OnPropertyChanged(nameof(SelectedKindLabel));
        OnPropertyChanged(nameof(SelectedIsAnswer));
        OnPropertyChanged(nameof(SelectedIsHint));
        OnPropertyChanged(nameof(SelectedIsCommand));
        OnPropertyChanged(nameof(SelectedIsBanword));
        OnPropertyChanged(nameof(SelectedHasPunishmentField));
        OnPropertyChanged(nameof(SelectedCanFavorite));
        OnPropertyChanged(nameof(SelectedIsExpandable));
        OnPropertyChanged(nameof(SelectedIsLeaf));
        OnPropertyChanged(nameof(SelectedIsCategory));
        OnPropertyChanged(nameof(DetailText));
        OnPropertyChanged(nameof(DetailTextLabel));
        OnPropertyChanged(nameof(DetailDisplayIcon));
        OnPropertyChanged(nameof(VariablesHint));
        _data.Save(createBackup: true);
    }

    /// <summary>
    /// Accepts a `NodeKind` directly or its name in any letter case, so "hint" gives `Hint`. Null,
    /// other types and unknown strings all fall back to `Category`.
    /// </summary>
    private static NodeKind ParseKind(object? parameter) => parameter switch
    {
        NodeKind k => k,
        string s when Enum.TryParse<NodeKind>(s, ignoreCase: true, out var k) => k,
        _ => NodeKind.Category
    };

    private void ToggleFavorite()
    {
        var node = SelectedNode;
        // Applies the same rule as `SelectedCanFavorite`: only leaves that are not banwords can be
        // favorites.
        if (node is null || !node.IsLeaf || node.IsBanword) return;
        node.IsFavorite = !node.IsFavorite;
        _data.Save(createBackup: true);
        Toast?.Invoke(node.IsFavorite ? "В избранном" : "Убрано из избранного");
    }

    private enum TreeOp { Up, Down, Promote, Demote }

    private void Move(TreeOp op)
    {
        var node = SelectedNode;
        if (node is null) return;
        switch (op)
        {
            case TreeOp.Up: ReorderSibling(node, -1); break;
            case TreeOp.Down: ReorderSibling(node, +1); break;
            case TreeOp.Promote: Promote(node); break;
            case TreeOp.Demote: Demote(node); break;
        }
    }

    /// <summary>
    /// Moves the node one step among its siblings. A delta of -1 moves it up and +1 moves it down.
    /// </summary>
    private void ReorderSibling(NodeViewModel node, int delta)
    {
        var siblings = node.Parent?.Children ?? Roots;
        var modelSiblings = node.Parent?.Model.Children ?? _data.Document.Roots;
        var from = siblings.IndexOf(node);
        var to = from + delta;
        // A move past either end is ignored.
        if (to < 0 || to >= siblings.Count) return;
        siblings.Move(from, to);
        (modelSiblings[from], modelSiblings[to]) = (modelSiblings[to], modelSiblings[from]);
        // Re-applies the selection flag and ancestor expansion after the move.
        SelectNode(node);
        _data.Save(createBackup: true);
    }

    private void Promote(NodeViewModel node)
    {
        var parent = node.Parent;
        if (parent is null) return; // already top-level
        // The node leaves its parent and is inserted right after that parent in the grandparent's
        // list. Roots [X,P] where P holds N become [X,P,N].
        var grandSiblings = parent.Parent?.Children ?? Roots;
        var grandModels = parent.Parent?.Model.Children ?? _data.Document.Roots;

        parent.Children.Remove(node);
        parent.Model.Children.Remove(node.Model);
        // The parent is still in `grandSiblings`, so this index is valid after the node is removed
        // from the parent.
        var parentIndex = grandSiblings.IndexOf(parent);
        // The parent is passed when the view model is constructed, so a new view model is built
        // for the same model under the new parent. `ReindexSubtree` then points the index at it
        // and at the children it exposes.
        var newVm = new NodeViewModel(node.Model, parent.Parent);
        ReindexSubtree(newVm);
        grandSiblings.Insert(parentIndex + 1, newVm);
        grandModels.Insert(parentIndex + 1, node.Model);
        SelectNode(newVm);
        _data.Save(createBackup: true);
    }

    private void Demote(NodeViewModel node)
    {
        var siblings = node.Parent?.Children ?? Roots;
        var modelSiblings = node.Parent?.Model.Children ?? _data.Document.Roots;
        var index = siblings.IndexOf(node);
        // An index of 0, or -1 if the node is not found, means there is no earlier sibling to nest
        // under.
        if (index <= 0) return; // no previous sibling to nest under

        var previous = siblings[index - 1];
        // Only a category can take children, so any other kind is refused as the new parent.
        if (!previous.IsCategory)
        {
            Toast?.Invoke("Вложить можно только в категорию");
            return;
        }

        // The node is removed from both lists at the same index and then appended as the last
        // child of the previous category.
        siblings.RemoveAt(index);
        modelSiblings.RemoveAt(index);
        // A new view model is built for the new parent, the same way as in `Promote`.
        var newVm = new NodeViewModel(node.Model, previous);
        ReindexSubtree(newVm);
        previous.Children.Add(newVm);
        previous.Model.Children.Add(node.Model);
        // Expands the new parent explicitly so the moved node is visible.
        previous.IsExpanded = true;
        SelectNode(newVm);
        _data.Save(createBackup: true);
    }

    private void ReindexSubtree(NodeViewModel vm)
    {
        // Overwrites existing entries, which replaces the view models that are no longer shown
        // after a move.
        _index[vm.Model] = vm;
        foreach (var child in vm.Children) ReindexSubtree(child);
    }

    private void RunSearch()
    {
        // Results are rebuilt from scratch on every query change.
        SearchResults.Clear();
        if (!IsSearching) return;
        foreach (var result in _search.Search(SearchText, false))
        {
            // Model nodes without an indexed view model are skipped, so only rows that can be
            // selected are listed.
            if (_index.TryGetValue(result.Node, out var vm))
                SearchResults.Add(new EditorSearchRow { Node = vm, Path = result.Path });
        }
    }

    public void SelectFromSearch(EditorSearchRow row)
    {
        // Clearing the query first empties the results and turns `IsSearching` off, then the
        // chosen node is selected in the tree.
        SearchText = string.Empty;
        SelectNode(row.Node);
    }

    private void SelectNode(NodeViewModel? vm)
    {
        // Clears the flag on the previous node so only one view model is marked as selected.
        if (SelectedNode is not null) SelectedNode.IsSelected = false;
        SelectedNode = vm;
        if (vm is not null)
        {
            // Walks up through every ancestor and expands it so the selected node is visible in
            // the tree.
            for (var p = vm.Parent; p is not null; p = p.Parent) p.IsExpanded = true;
            vm.IsSelected = true;
        }
    }

    // --------------------------------------------------------------- persistence

    private void QueueSave()
    {
        // Restarting pushes the save 400 ms past the latest edit. Five keystrokes typed 100 ms
        // apart produce one save, 400 ms after the last keystroke.
        _saveDebounce.Stop();
        _saveDebounce.Start();
    }

    /// <summary>
    /// Writes a pending debounced edit right away. If nothing is pending, it does nothing.
    /// </summary>
    public void FlushSave()
    {
        if (_saveDebounce.IsEnabled)
        {
            _saveDebounce.Stop();
            _data.Save(createBackup: true);
        }
    }

    /// <summary>Экспорт: всей базы (roots == null) или выбранных пунктов.</summary>
    public void DoExport(string path, IReadOnlyList<MenuNode>? roots = null)
    {
        // A null `roots` exports the whole base; otherwise only the given nodes are exported.
        _data.ExportTo(path, roots);
        Toast?.Invoke(roots is null ? "Экспортировано полностью" : "Экспортировано (выбранное)");
    }

    /// <summary>
    /// Only loads the file, without changing the current data, so the caller can then choose
    /// `ImportReplace` or `ImportMerge`.
    /// </summary>
    public MenuDocument LoadImportFile(string path) => _data.LoadDocumentFrom(path);

    public void ImportReplace(MenuDocument doc)
    {
        _data.ImportReplace(doc);
        // The document contents have changed, so the tree and `_index` are rebuilt and the
        // selection is cleared.
        BuildTree();
        Toast?.Invoke("Импорт: база заменена");
    }

    public void ImportMerge(MenuDocument doc)
    {
        _data.MergeDocument(doc);
        // The merged document is rebuilt into view models so the added nodes appear and can be
        // found by search.
        BuildTree();
        Toast?.Invoke("Импорт: добавлено к базе");
    }

    private void CreateBackup()
    {
        // Makes a manual backup on request, separate from the backups written by each save.
        _data.CreateBackup();
        Toast?.Invoke("Резервная копия создана");
    }
}
