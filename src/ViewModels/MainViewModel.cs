/*
 * Backs an overlay with three modes: launcher, admin and editor. In launcher mode a stack of
 * categories (_path) decides what Items shows. A non-empty search replaces that list with
 * SearchService results, and the root menu gets a synthetic favorites category added at the front.
 * Focus changes and search typing each restart their own DispatcherTimer, so UpdatePreview and
 * Refresh run once the input pauses. Admin mode edits ten slots that are saved to the document 500
 * ms after the last edit, or takes a bulk text, and passes the trimmed commands to
 * AdminExecuteRequested. Settings properties write through to Settings and call PersistSettings,
 * so the view has to assign Settings, PersistSettings and ResolveAnswerText and handle the events.
 */
using System.Collections.ObjectModel;
using System.Windows.Threading;
using MajesticHelper.Helpers;
using MajesticHelper.Models;
using MajesticHelper.Services;

namespace MajesticHelper.ViewModels;

public sealed class MainViewModel : ObservableObject
{
    /// <summary>
    /// The speed slider works on indexes into this array rather than on the speeds themselves;
    /// InjectionSpeedIndex maps a stored speed back to its index by exact match.
    /// </summary>
    private static readonly double[] SpeedSteps =
        { 0.5, 0.75, 1.0, 1.25, 1.5, 2.0, 3.0, 5.0, 10.0, 12.5, 15.0 };
    private readonly DataService _data;
    private readonly SearchService _search;

    public event Action<string>? Toast;
    public event Action? HideRequested;
    public event Action<string>? ExecuteRequested;
    public event Action<IReadOnlyList<string>>? AdminExecuteRequested;
    public event Action? ReloadRequested;

    private bool _showSettings;
    public bool ShowSettings { get => _showSettings; set => SetProperty(ref _showSettings, value); }

    private OverlayMode _mode = OverlayMode.Launcher;
    /// <summary>
    /// Acts only on a real change: it raises the three mode flags, closes the settings panel, and
    /// when entering Admin reloads the slots from the document so they match what is stored.
    /// </summary>
    public OverlayMode Mode { get => _mode; set { if (SetProperty(ref _mode, value)) { OnPropertyChanged(nameof(IsLauncher)); OnPropertyChanged(nameof(IsAdminMode)); OnPropertyChanged(nameof(IsEditorMode)); ShowSettings = false; if (value == OverlayMode.Admin) LoadAdminCommands(); } } }
    public bool IsLauncher => _mode == OverlayMode.Launcher;
    public bool IsAdminMode => _mode == OverlayMode.Admin;
    public bool IsEditorMode => _mode == OverlayMode.Editor;

    /// <summary>
    /// Each settings toggle reads through Settings with a default while Settings is null
    /// (FavoritesMenuEnabled false, TextExpansionEnabled and UseClipboardPaste true). A setter does
    /// nothing while Settings is null or the value is unchanged; otherwise it writes, notifies and
    /// calls PersistSettings.
    /// </summary>
    public bool FavoritesMenuEnabled { get => Settings?.FavoritesMenuEnabled ?? false; set { if (Settings != null && Settings.FavoritesMenuEnabled != value) { Settings.FavoritesMenuEnabled = value; OnPropertyChanged(nameof(FavoritesMenuEnabled)); PersistSettings?.Invoke(); } } }
    public bool TextExpansionEnabled { get => Settings?.TextExpansionEnabled ?? true; set { if (Settings != null && Settings.TextExpansionEnabled != value) { Settings.TextExpansionEnabled = value; OnPropertyChanged(nameof(TextExpansionEnabled)); PersistSettings?.Invoke(); } } }
    public bool UseClipboardPaste { get => Settings?.UseClipboardPaste ?? true; set { if (Settings != null && Settings.UseClipboardPaste != value) { Settings.UseClipboardPaste = value; OnPropertyChanged(nameof(UseClipboardPaste)); PersistSettings?.Invoke(); } } }
    public bool TopOverlayDisabled { get => Settings?.TopOverlayDisabled ?? false; set { if (Settings != null && Settings.TopOverlayDisabled != value) { Settings.TopOverlayDisabled = value; OnPropertyChanged(nameof(TopOverlayDisabled)); PersistSettings?.Invoke(); } } }
    public bool RmbAutoSend { get => Settings?.RmbAutoSend ?? false; set { if (Settings != null && Settings.RmbAutoSend != value) { Settings.RmbAutoSend = value; OnPropertyChanged(nameof(RmbAutoSend)); PersistSettings?.Invoke(); } } }
    public bool DiagnosticLogEnabled { get => Settings?.DiagnosticLogEnabled ?? false; set { if (Settings != null && Settings.DiagnosticLogEnabled != value) { Settings.DiagnosticLogEnabled = value; OnPropertyChanged(nameof(DiagnosticLogEnabled)); PersistSettings?.Invoke(); } } }

    // Переназначение горячих клавиш.
    public event Action? RebindStartRequested;
    public event Action? RebindFinished;
    /// <summary>
    /// Records which hotkey the next captured key is written to; None means no capture is pending.
    /// </summary>
    private enum RebindTarget { None, Open, Admin }
    private RebindTarget _rebindTarget = RebindTarget.None;
    public bool IsRebinding => _rebindTarget != RebindTarget.None;
    public bool IsRebindingOpen => _rebindTarget == RebindTarget.Open;
    public bool IsRebindingAdmin => _rebindTarget == RebindTarget.Admin;
    /// <summary>
    /// With no Settings the open hotkey is shown as virtual key 0x09 with the "Tab" fallback.
    /// </summary>
    public string OpenHotkeyName => KeyName(Settings?.OpenHotkeyVk ?? 0x09u, "Tab");
    /// <summary>
    /// A zero or missing admin key shows a fixed unassigned label instead of going through KeyName.
    /// </summary>
    public string AdminHotkeyName => (Settings?.AdminHotkeyVk ?? 0u) != 0 ? KeyName(Settings!.AdminHotkeyVk, "—") : "Не задано";
    /// <summary>
    /// Returns the fallback for code 0. Otherwise it asks WPF KeyInterop for the key name, and if
    /// the result is Key.None or the call throws, it formats the code as two-digit hex, so a code
    /// of 7 would read "0x07".
    /// </summary>
    private static string KeyName(uint vk, string fallback)
    {
        if (vk == 0) return fallback;
        try
        {
            var key = System.Windows.Input.KeyInterop.KeyFromVirtualKey((int)vk);
            return key != System.Windows.Input.Key.None ? key.ToString() : $"0x{vk:X2}";
        }
        catch { return $"0x{vk:X2}"; }
    }
    /// <summary>
    /// Does nothing without Settings. Otherwise it marks the target and raises RebindStartRequested
    /// so the view can start capturing keys. The view must then call CaptureHotkey or CancelRebind,
    /// or IsRebinding stays true.
    /// </summary>
    private void BeginRebind(RebindTarget target)
    {
        if (Settings == null) return;
        _rebindTarget = target;
        NotifyRebind();
        RebindStartRequested?.Invoke();
    }
    private void NotifyRebind()
    {
        OnPropertyChanged(nameof(IsRebinding));
        OnPropertyChanged(nameof(IsRebindingOpen));
        OnPropertyChanged(nameof(IsRebindingAdmin));
    }
    /// <summary>
    /// A zero code, or a call when no target is set, leaves the stored keys unchanged but still
    /// ends rebinding.
    /// </summary>
    public void CaptureHotkey(uint vk)
    {
        if (Settings != null && vk != 0)
        {
            if (_rebindTarget == RebindTarget.Open) Settings.OpenHotkeyVk = vk;
            else if (_rebindTarget == RebindTarget.Admin) Settings.AdminHotkeyVk = vk;
        }
        FinishRebind();
    }
    public void CancelRebind() => FinishRebind();
    /// <summary>
    /// Runs for both capture and cancel. It clears the target, refreshes both key labels and
    /// persists settings even when nothing changed.
    /// </summary>
    private void FinishRebind()
    {
        _rebindTarget = RebindTarget.None;
        NotifyRebind();
        OnPropertyChanged(nameof(OpenHotkeyName));
        OnPropertyChanged(nameof(AdminHotkeyName));
        PersistSettings?.Invoke();
        RebindFinished?.Invoke();
    }
    /// <summary>
    /// Same write-through pattern as the toggles above, with false as the default when Settings is
    /// null.
    /// </summary>
    public bool FavoritesMenuUsageSort { get => Settings?.FavoritesMenuUsageSort ?? false; set { if (Settings != null && Settings.FavoritesMenuUsageSort != value) { Settings.FavoritesMenuUsageSort = value; OnPropertyChanged(nameof(FavoritesMenuUsageSort)); PersistSettings?.Invoke(); } } }
    public int InjectionSpeedMax => SpeedSteps.Length - 1;
    /// <summary>
    /// The "0.##" format drops trailing zeros: 1.25 reads "x1.25" and 2.0 reads "x2".
    /// </summary>
    public string InjectionSpeedLabel => $"x{Settings?.InjectionSpeed ?? 1.0:0.##}";
    /// <summary>
    /// The getter looks up the stored speed by exact double equality. For example, a stored 1.5
    /// gives index 4, while a stored 1.1 is not in the table and gives index 2 (1.0), even though
    /// the label still reads "x1.1". The setter clamps first, so 20 becomes index 10, which is
    /// speed 15.0.
    /// </summary>
    public int InjectionSpeedIndex
    {
        get
        {
            var index = Array.IndexOf(SpeedSteps, Settings?.InjectionSpeed ?? 1.0);
            return index >= 0 ? index : 2;
        }
        set
        {
            var i = Math.Clamp(value, 0, SpeedSteps.Length - 1);
            var speed = SpeedSteps[i];
            if (Settings != null && Settings.InjectionSpeed != speed) { Settings.InjectionSpeed = speed; OnPropertyChanged(nameof(InjectionSpeedIndex)); OnPropertyChanged(nameof(InjectionSpeedLabel)); PersistSettings?.Invoke(); }
        }
    }
    /// <summary>
    /// Clamps to 50–3000 ms before comparing, so a value of 10 is stored as 50. The default is 240
    /// when Settings is null.
    /// </summary>
    public int AdminDelayMs { get => Settings?.AdminDelayMs ?? 240; set { var v = Math.Clamp(value, 50, 3000); if (Settings != null && Settings.AdminDelayMs != v) { Settings.AdminDelayMs = v; OnPropertyChanged(nameof(AdminDelayMs)); PersistSettings?.Invoke(); } } }
    /// <summary>
    /// Clamped to 1–50. With no Settings it reports AdminSlotCount (10).
    /// </summary>
    public int FavoritesMenuCount { get => Settings?.FavoritesMenuCount ?? AdminSlotCount; set { var v = Math.Clamp(value, 1, 50); if (Settings != null && Settings.FavoritesMenuCount != v) { Settings.FavoritesMenuCount = v; OnPropertyChanged(nameof(FavoritesMenuCount)); PersistSettings?.Invoke(); } } }
    public ObservableCollection<AdminSlot> AdminCommands { get; } = new();

    private const int AdminSlotCount = 10;
    /// <summary>
    /// Debounce timer for slot edits. Its Tick stops it and saves, so one pause after typing gives
    /// exactly one save.
    /// </summary>
    private readonly DispatcherTimer _adminSave;
    /// <summary>
    /// Set while LoadAdminCommands writes slot text, so those writes do not schedule a save of the
    /// same data back to the document.
    /// </summary>
    private bool _loadingAdmin;
    private bool _adminBulkMode;
    public bool IsAdminBulk { get => _adminBulkMode; set { if (SetProperty(ref _adminBulkMode, value)) OnPropertyChanged(nameof(IsAdminEntry)); } }
    public bool IsAdminEntry => !_adminBulkMode;
    private string _adminBulkText = string.Empty;
    public string AdminBulkText { get => _adminBulkText; set => SetProperty(ref _adminBulkText, value); }
    /// <summary>
    /// Fills the fixed set of slots from the document list by position. Entries beyond the slot
    /// count are ignored, and null or missing entries become empty. For example, three stored
    /// commands fill slots 0–2 and clear slots 3–9.
    /// </summary>
    private void LoadAdminCommands()
    {
        _loadingAdmin = true;
        var commands = _data.Document.AdminCommands ?? new List<string>();
        for (int j = 0; j < AdminCommands.Count; j++)
            AdminCommands[j].Text = j < commands.Count ? (commands[j] ?? string.Empty) : string.Empty;
        _loadingAdmin = false;
    }
    /// <summary>
    /// Restarting the timer on each change means the save happens 500 ms after the last edit, not
    /// after the first.
    /// </summary>
    private void OnAdminSlotChanged()
    {
        if (_loadingAdmin) return;
        _adminSave.Stop();
        _adminSave.Start();                                    // дебаунс ввода
    }
    private void SaveAdminCommands()
    {
        // Writes every slot, empty ones included, so the stored list keeps slot positions rather
        // than only the filled commands.
        _data.Document.AdminCommands = AdminCommands.Select(s => s.Text ?? string.Empty).ToList();
        _data.Save(autoFill: false);                            // без автозаполнения полей
    }
    /// <summary>
    /// Builds the command list from either the bulk text or the slots and drops blank entries. With
    /// none left it only shows a toast. Otherwise it hides the overlay, raises
    /// AdminExecuteRequested with the list, and reports the count.
    /// </summary>
    private void ExecuteAdmin()
    {
        List<string> list;
        if (IsAdminBulk)
            list = (_adminBulkText ?? string.Empty).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
        else
        {
            // A running timer means an edit is not yet saved; saving now keeps the document in
            // step with what is about to run. Bulk text is never written to the document.
            if (_adminSave.IsEnabled) { _adminSave.Stop(); SaveAdminCommands(); }
            list = AdminCommands.Select(s => s.Text?.Trim() ?? string.Empty).Where(c => c.Length > 0).ToList();
        }
        if (list.Count == 0) { Toast?.Invoke("Нет команд для выполнения"); return; }
        HideRequested?.Invoke();
        AdminExecuteRequested?.Invoke(list);
        Toast?.Invoke($"Выполняю команды: {list.Count}");
    }

    /// <summary>
    /// Replaced as a whole by Refresh; PreviewChildren holds the visible children of a focused
    /// category for the preview card.
    /// </summary>
    public ObservableRangeCollection<OverlayItem> Items { get; } = new();
    public ObservableRangeCollection<OverlayItem> PreviewChildren { get; } = new();
    /// <summary>
    /// Supplies the text to copy for an answer node. A null result makes CopyLeaf stop without
    /// copying, and an unassigned delegate has the same effect.
    /// </summary>
    public Func<MenuNode, string?>? ResolveAnswerText { get; set; }
    /// <summary>
    /// Until this is assigned, the settings properties return their defaults and their setters
    /// ignore input.
    /// </summary>
    public AppSettings? Settings { get; set; }
    public Action? PersistSettings { get; set; }

    private OverlayItem? _focusedItem;
    public OverlayItem? FocusedItem
    {
        get => _focusedItem;
        set
        {
            // A change restarts the 45 ms preview timer, so quick focus moves such as held arrow
            // keys build the preview only once. HasFocus and the Focused* flags are raised from
            // UpdatePreview, so they update after that delay.
            if (SetProperty(ref _focusedItem, value))
            {
                _previewDebounce.Stop();
                _previewDebounce.Start();
            }
        }
    }

    private string _searchText = string.Empty;
    public string SearchText
    {
        get => _searchText;
        // An emptied or whitespace-only query refreshes at once; any other text waits 150 ms after
        // the last keystroke. IsSearching trims the text, so "  " does not count as a search.
        set { if (SetProperty(ref _searchText, value)) { OnPropertyChanged(nameof(IsSearching)); _searchDebounce.Stop(); if (value.Trim().Length == 0) Refresh(); else _searchDebounce.Start(); } }
    }
    public bool IsSearching => SearchText.Trim().Length > 0;

    private string _locationLabel = "Главное меню";
    public string LocationLabel { get => _locationLabel; private set => SetProperty(ref _locationLabel, value); }
    /// <summary>
    /// True inside any category or during a search; Back handles both cases.
    /// </summary>
    public bool CanGoBack => _path.Count > 0 || IsSearching;
    public bool HasFocus => FocusedItem != null;

    private string _previewName = string.Empty;
    public string PreviewName { get => _previewName; private set => SetProperty(ref _previewName, value); }
    private string _previewText = string.Empty;
    public string PreviewText { get => _previewText; private set => SetProperty(ref _previewText, value); }
    private string _previewIcon = string.Empty;
    public string PreviewIcon { get => _previewIcon; private set => SetProperty(ref _previewIcon, value); }
    private string _previewBadge = string.Empty;
    public string PreviewBadge { get => _previewBadge; private set => SetProperty(ref _previewBadge, value); }
    private string _previewMeta = string.Empty;
    public string PreviewMeta { get => _previewMeta; private set => SetProperty(ref _previewMeta, value); }
    private bool _previewIsAnswer;
    public bool PreviewIsAnswer { get => _previewIsAnswer; private set => SetProperty(ref _previewIsAnswer, value); }
    private bool _previewIsHint;
    public bool PreviewIsHint { get => _previewIsHint; private set => SetProperty(ref _previewIsHint, value); }
    private bool _previewIsCategory;
    public bool PreviewIsCategory { get => _previewIsCategory; private set => SetProperty(ref _previewIsCategory, value); }
    private bool _previewIsCommand;
    public bool PreviewIsCommand { get => _previewIsCommand; private set => SetProperty(ref _previewIsCommand, value); }
    private bool _previewCanCopy;
    public bool PreviewCanCopy { get => _previewCanCopy; private set => SetProperty(ref _previewCanCopy, value); }
    private bool _previewCanExecute;
    public bool PreviewCanExecute { get => _previewCanExecute; private set => SetProperty(ref _previewCanExecute, value); }
    private string _previewPunishment = string.Empty;
    public string PreviewPunishment { get => _previewPunishment; private set => SetProperty(ref _previewPunishment, value); }
    private bool _previewHasPunishment;
    public bool PreviewHasPunishment { get => _previewHasPunishment; private set => SetProperty(ref _previewHasPunishment, value); }
    private string _previewShortcut = string.Empty;
    public string PreviewShortcut { get => _previewShortcut; private set => SetProperty(ref _previewShortcut, value); }
    private bool _previewHasShortcut;
    public bool PreviewHasShortcut { get => _previewHasShortcut; private set => SetProperty(ref _previewHasShortcut, value); }

    /// <summary>
    /// Copy is offered for expandable nodes. Favoriting needs a leaf that is not a banword, the
    /// same rule ToggleFavorite enforces.
    /// </summary>
    public bool CanCopy => FocusedItem?.Node.IsExpandable == true;
    public bool FocusedIsLeaf => FocusedItem?.IsLeaf == true;
    public bool FocusedIsFavorite => FocusedItem?.IsFavorite == true;
    public bool FocusedCanFavorite => FocusedItem?.IsLeaf == true && !FocusedItem.Node.IsBanword;

    public RelayCommand ActivateCommand { get; }
    public RelayCommand ActivateFocusedCommand { get; }
    public RelayCommand OpenChildCommand { get; }
    public RelayCommand BackCommand { get; }
    public RelayCommand HomeCommand { get; }
    public RelayCommand ToggleFavoriteCommand { get; }
    public RelayCommand CopyCommand { get; }
    public RelayCommand ExecuteCommandCommand { get; }
    public RelayCommand ClearSearchCommand { get; }
    public RelayCommand ReloadCommand { get; }
    public RelayCommand ToggleSettingsCommand { get; }
    public RelayCommand CloseSettingsCommand { get; }
    public RelayCommand ShowLauncherCommand { get; }
    public RelayCommand ShowAdminCommand { get; }
    public RelayCommand ShowAdminEntryCommand { get; }
    public RelayCommand ShowAdminBulkCommand { get; }
    public RelayCommand ShowEditorCommand { get; }
    public RelayCommand ExecuteAdminCommandCommand { get; }
    public RelayCommand BeginRebindCommand { get; }
    public RelayCommand BeginAdminRebindCommand { get; }

    /// <summary>
    /// The timers are created before the first Refresh, because Refresh sets FocusedItem and that
    /// setter restarts _previewDebounce. After construction, every DataService.Changed event
    /// rebuilds the list.
    /// </summary>
    public MainViewModel(DataService data, SearchService search)
    {
        _data = data;
        _search = search;
        ActivateCommand = new RelayCommand(p => Activate(p as OverlayItem));
        ActivateFocusedCommand = new RelayCommand(_ => Activate(FocusedItem));
        OpenChildCommand = new RelayCommand(p => DrillIntoChild(p as OverlayItem));
        BackCommand = new RelayCommand(_ => Back(), _ => CanGoBack);
        HomeCommand = new RelayCommand(_ => GoHome());
        ToggleFavoriteCommand = new RelayCommand(p => ToggleFavorite((p as OverlayItem)?.Node ?? FocusedItem?.Node));
        CopyCommand = new RelayCommand(_ => CopyFocused(), _ => CanCopy);
        ExecuteCommandCommand = new RelayCommand(_ => ExecuteFocused(), _ => FocusedItem?.Node.IsCommand == true);
        ClearSearchCommand = new RelayCommand(_ => SearchText = string.Empty);
        ReloadCommand = new RelayCommand(_ => ReloadRequested?.Invoke());
        ToggleSettingsCommand = new RelayCommand(_ => ShowSettings = !ShowSettings);
        CloseSettingsCommand = new RelayCommand(_ => ShowSettings = false);
        ShowLauncherCommand = new RelayCommand(_ => Mode = OverlayMode.Launcher);
        ShowAdminCommand = new RelayCommand(_ => Mode = OverlayMode.Admin);
        ShowAdminEntryCommand = new RelayCommand(_ => IsAdminBulk = false);
        ShowAdminBulkCommand = new RelayCommand(_ => IsAdminBulk = true);
        ShowEditorCommand = new RelayCommand(_ => Mode = OverlayMode.Editor);
        BeginRebindCommand = new RelayCommand(_ => BeginRebind(RebindTarget.Open));
        BeginAdminRebindCommand = new RelayCommand(_ => BeginRebind(RebindTarget.Admin));
        ExecuteAdminCommandCommand = new RelayCommand(_ => ExecuteAdmin());
        // The slots are created once and never removed, so the slot count stays AdminSlotCount;
        // each slot reports edits through OnAdminSlotChanged.
        for (int i = 0; i < AdminSlotCount; i++) AdminCommands.Add(new AdminSlot(i, string.Empty, OnAdminSlotChanged));
        _adminSave = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
        _adminSave.Tick += (_, _) => { _adminSave.Stop(); SaveAdminCommands(); };
        _previewDebounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(45) };
        _previewDebounce.Tick += (_, _) => { _previewDebounce.Stop(); UpdatePreview(); };
        _searchDebounce = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(150) };
        _searchDebounce.Tick += (_, _) => { _searchDebounce.Stop(); Refresh(); };
        _data.Changed += Refresh;
        Refresh();
        LoadAdminCommands();
    }

    /// <summary>
    /// Writes the search backing field directly and raises its notification by hand. This skips the
    /// SearchText setter's debounce logic, leaving one Refresh at the root.
    /// </summary>
    public void ResetToRoot() { _path.Clear(); _searchText = string.Empty; OnPropertyChanged(nameof(SearchText)); Refresh(); }

    /// <summary>
    /// Rebuilds Items from one of three sources: search results, the root menu, or the top of _path
    /// (the favorites listing or a category's visible children). It then sets the location label
    /// and focuses the first item, which is null for an empty list.
    /// </summary>
    private void Refresh()
    {
        var list = new List<OverlayItem>();
        if (IsSearching)
        {
            var query = SearchText.Trim();
            // SearchText is passed untrimmed while the label shows the trimmed query. Results are
            // capped at SearchLimit (60), and total reports the full match count.
            var results = _search.Search(SearchText, strictAnswersOnly: false, limit: SearchLimit, total: out var total);
            foreach (var r in results) list.Add(new OverlayItem { Node = r.Node, SubLabel = r.Path });
            // When more matches exist than are shown, for example 60 of 140, the label shows both
            // numbers so the user can narrow the query.
            LocationLabel = total > results.Count ? $"Поиск: \"{query}\" — показано {results.Count} из {total} (уточните запрос)" : "Поиск: \"" + query + "\"";
        }
        else if (_path.Count == 0)
        {
            var favorites = _search.Favorites();
            if (favorites.Count > 0)
            {
                // The synthetic category gets fresh children on every root refresh so its preview
                // card lists the current favorites. It is added only when at least one favorite
                // exists.
                _favoritesNode.Children = favorites.Select(f => f.Node).ToList();
                list.Add(new OverlayItem { Node = _favoritesNode });
            }
            foreach (var root in _data.Document.Roots) if (!root.HideFromMenu) list.Add(new OverlayItem { Node = root });
            LocationLabel = "Главное меню";
        }
        else
        {
            // This is a reference check against the synthetic node. When it is on top of the path,
            // the list comes from the search service with a path sub-label rather than from
            // Children.
            if (_path[^1] == _favoritesNode)
            {
                foreach (var f in _search.Favorites()) list.Add(new OverlayItem { Node = f.Node, SubLabel = f.Path });
                LocationLabel = "Избранное";
            }
            else
            {
                foreach (var child in _path[^1].Children) if (!child.HideFromMenu) list.Add(new OverlayItem { Node = child });
                // For example, a path of A then B gives the label "A  ›  B".
                LocationLabel = string.Join("  ›  ", _path.Select(n => n.Name));
            }
        }
        Items.ReplaceAll(list);
        FocusedItem = Items.FirstOrDefault();
        OnPropertyChanged(nameof(IsSearching));
        OnPropertyChanged(nameof(CanGoBack));
        // The Back button's enabled state depends on both the path and the search, so it is
        // re-queried after every rebuild.
        BackCommand.RaiseCanExecuteChanged();
    }

    /// <summary>
    /// Runs from the preview timer. With no focus it clears every preview field and the children
    /// list. Otherwise it fills them from the focused node, and the if/else chain picks the first
    /// matching kind in this order: category, answer, command, banword, then hint.
    /// </summary>
    private void UpdatePreview()
    {
        var item = FocusedItem;
        OnPropertyChanged(nameof(HasFocus));
        OnPropertyChanged(nameof(FocusedIsLeaf));
        OnPropertyChanged(nameof(FocusedIsFavorite));
        OnPropertyChanged(nameof(FocusedCanFavorite));
        if (item == null)
        {
            PreviewBadge = PreviewMeta = PreviewIcon = PreviewText = PreviewName = string.Empty;
            PreviewIsHint = PreviewIsAnswer = PreviewIsCategory = false;
            PreviewPunishment = string.Empty; PreviewHasPunishment = false;
            PreviewShortcut = string.Empty; PreviewHasShortcut = false;
            PreviewIsCommand = PreviewCanCopy = PreviewCanExecute = false;
            PreviewChildren.Clear();
            CopyCommand.RaiseCanExecuteChanged();
            ExecuteCommandCommand.RaiseCanExecuteChanged();
            OnPropertyChanged(nameof(CanCopy));
            return;
        }

        var node = item.Node;
        PreviewName = node.Name;
        PreviewIcon = item.Icon;
        PreviewIsAnswer = node.IsAnswer;
        PreviewIsHint = node.IsHint;
        PreviewIsCommand = node.IsCommand;
        PreviewIsCategory = node.IsCategory;
        PreviewCanCopy = node.IsAnswer || node.IsCommand;
        PreviewCanExecute = node.IsCommand;
        // Only categories show children, filtered by HideFromMenu like the main list, so they
        // match what entering the category will show.
        PreviewChildren.ReplaceAll(node.IsCategory
            ? node.Children.Where(c => !c.HideFromMenu).Select(c => new OverlayItem { Node = c })
            : Array.Empty<OverlayItem>());

        PreviewPunishment = item.Punishment;
        PreviewHasPunishment = item.HasPunishment;
        PreviewShortcut = item.Shortcut;
        PreviewHasShortcut = item.HasShortcut;

        if (node.IsCategory)
        {
            PreviewBadge = "КАТЕГОРИЯ";
            PreviewText = string.Empty;
            PreviewMeta = item.Secondary;
        }
        else if (node.IsAnswer)
        {
            PreviewBadge = "ОТВЕТ";
            PreviewText = node.Text ?? string.Empty;
            // The note appears when VariableService finds variables in the answer text, since
            // copying will then ask for values.
            PreviewMeta = VariableService.HasVariables(node.Text) ? "Содержит переменные — при копировании запросит значения." : string.Empty;
        }
        else if (node.IsCommand)
        {
            PreviewBadge = "КОМАНДА";
            PreviewText = CommandMarker.Strip(node.Text);
            // The marker is stripped for display, but the check for '|' uses the raw text.
            PreviewMeta = node.Text?.IndexOf('|') >= 0 ? "При вводе сокращения курсор встанет на месте «|»." : "Вводится сокращением (см. вкладку редактора).";
        }
        else if (node.IsBanword)
        {
            PreviewBadge = "БАНВОРД";
            PreviewText = node.Text ?? string.Empty;
            PreviewMeta = "Запрещённое слово — справочно, не копируется.";
        }
        else
        {
            PreviewBadge = "ПОДСКАЗКА";
            PreviewText = node.Text ?? string.Empty;
            PreviewMeta = "Справочная информация — не копируется.";
        }
        CopyCommand.RaiseCanExecuteChanged();
        ExecuteCommandCommand.RaiseCanExecuteChanged();
        OnPropertyChanged(nameof(CanCopy));
    }

    /// <summary>
    /// Sends the focused command's text with the marker removed. A non-command, or a blank result
    /// after stripping, sends nothing.
    /// </summary>
    private void ExecuteFocused()
    {
        var node = FocusedItem?.Node;
        if (node == null || !node.IsCommand) return;
        var command = CommandMarker.Strip(node.Text);            // команда может содержать |
        if (string.IsNullOrWhiteSpace(command)) return;
        HideRequested?.Invoke();
        ExecuteRequested?.Invoke(command);
        Toast?.Invoke("Команда отправлена");
    }

    /// <summary>
    /// Entering a category from search results clears the search without the debounce and rebuilds
    /// the path from the roots, so Back walks real ancestors. Outside a search it pushes the
    /// category. Expandable non-categories are copied, and any other node does nothing.
    /// </summary>
    private void Activate(OverlayItem? item)
    {
        if (item == null) return;
        var node = item.Node;
        if (node.IsCategory)
        {
            if (IsSearching)
            {
                _searchText = string.Empty;
                OnPropertyChanged(nameof(SearchText));
                _path.Clear();
                // If no chain of categories from a root leads to the node, TryBuild leaves the
                // path empty and Refresh shows the root menu.
                BuildPathTo(node);
            }
            else
                _path.Add(node);
            Refresh();
        }
        else if (node.IsExpandable)
            CopyLeaf(node);
    }

    // Вложенные элементы карточки выделенной категории — как способ показать, что она есть.
    // По клику/Enter переходим внутрь категории и помечаем выбранным вложенный элемент.
    private void DrillIntoChild(OverlayItem? child)
    {
        if (child == null) return;
        // The preview children belong to the focused category, so that category is the one
        // entered, as Activate enters it: from a search result the path is rebuilt from the roots.
        var parent = FocusedItem?.Node;
        if (parent == null || !parent.IsCategory) return;

        Activate(FocusedItem);

        // Refresh has already focused the first item. This moves focus to the entry for the
        // clicked child, matched by node reference, and leaves the first item focused when none
        // matches.
        var match = Items.FirstOrDefault(i => ReferenceEquals(i.Node, child.Node));
        if (match != null) FocusedItem = match;
    }

    private void CopyFocused()
    {
        var node = FocusedItem?.Node;
        if (node != null && node.IsExpandable) CopyLeaf(node);
    }

    /// <summary>
    /// Commands are copied with the marker stripped. Answers go through ResolveAnswerText, and a
    /// null result, from a cancelled prompt or an unassigned delegate, stops silently. The overlay
    /// hides only after a successful copy; a failed copy only shows a toast.
    /// </summary>
    private void CopyLeaf(MenuNode node)
    {
        string? text;
        if (node.IsCommand)
            text = CommandMarker.Strip(node.Text);
        else
        {
            text = ResolveAnswerText?.Invoke(node);
            if (text == null) return;                         // отменили ввод переменных
        }
        if (ClipboardService.TrySetText(text ?? string.Empty)) { Toast?.Invoke("Текст скопирован"); HideRequested?.Invoke(); }
        else Toast?.Invoke("Не удалось скопировать");
    }

    /// <summary>
    /// Depth-first search that tries the roots in order and stops at the first one containing the
    /// target.
    /// </summary>
    private void BuildPathTo(MenuNode target)
    {
        foreach (var root in _data.Document.Roots) if (TryBuild(root, target)) break;
    }

    /// <summary>
    /// Pushes the node, descends only into category children, and pops on failure, so on success
    /// _path holds exactly the chain from the root to the target. For example, root A, category B,
    /// target C gives [A, B, C]. Nodes are compared with ==.
    /// </summary>
    private bool TryBuild(MenuNode node, MenuNode target)
    {
        _path.Add(node);
        if (node == target) return true;
        foreach (var child in node.Children) if (child.IsCategory && TryBuild(child, target)) return true;
        _path.RemoveAt(_path.Count - 1);
        return false;
    }

    private void Back()
    {
        // Going back from a search clears it through the setter, which refreshes immediately
        // because the text is now empty; the path is kept.
        if (IsSearching) { SearchText = string.Empty; return; }
        if (_path.Count > 0) { _path.RemoveAt(_path.Count - 1); Refresh(); }
    }

    private void GoHome() { _path.Clear(); _searchText = string.Empty; OnPropertyChanged(nameof(SearchText)); Refresh(); }

    /// <summary>
    /// Applies only to leaves that are not banwords. It saves without auto-fill, then rebuilds the
    /// list, which also rebuilds the favorites entry and moves focus to the first item.
    /// </summary>
    private void ToggleFavorite(MenuNode? node)
    {
        if (node == null || !node.IsLeaf || node.IsBanword) return;
        node.IsFavorite = !node.IsFavorite;
        _data.Save(autoFill: false);
        Refresh();
        Toast?.Invoke(node.IsFavorite ? "Добавлено в избранное" : "Удалено из избранного");
    }

    private readonly DispatcherTimer _previewDebounce;
    private readonly DispatcherTimer _searchDebounce;
    private const int SearchLimit = 60;
    /// <summary>
    /// The navigation stack: empty means the root menu, and the last element is the category on
    /// screen.
    /// </summary>
    private readonly List<MenuNode> _path = new();
    /// <summary>
    /// This category is built in memory and is not part of the document's roots, so BuildPathTo
    /// never reaches it; only the root menu and Refresh use it.
    /// </summary>
    private readonly MenuNode _favoritesNode = new() { Kind = NodeKind.Category, Name = "Избранное", Icon = "⭐" };
}
