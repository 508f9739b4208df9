/*
 * Builds the program at startup: loads the data folder into a DataService and hands it to the
 * search service, both view models and the main window. It then wires their events to the toast,
 * hide and reload actions. Two settings flags are applied once and again whenever the main view
 * model reports a change to either of them. The input hook service is created after all wiring,
 * and on exit it is disposed before the editor's pending save is flushed.
 */
using System.IO;
using System.Windows;
using MajesticHelper.Services;
using MajesticHelper.ViewModels;
using MajesticHelper.Views;

namespace MajesticHelper;

/// <summary>
/// The entry point: loads the data folder and joins the services, the view models and the windows.
/// </summary>
public partial class App : Application
{
    private EditorViewModel? _editor;
    private InputHookService? _hooks;

    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var data = new DataService(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OverlayHelper"));
        data.Load();
        DebugLog.Folder = data.Folder;
        var search = new SearchService(data);
        var main = new MainViewModel(data, search) { Settings = data.Settings, PersistSettings = data.SaveSettings };
        var editor = _editor = new EditorViewModel(data, search);

        var window = new MainWindow(main, editor, data);
        MainWindow = window;
        var toast = new ToastWindow();
        main.Toast += toast.ShowText;
        editor.Toast += toast.ShowText;
        main.HideRequested += window.Hide;
        main.ResolveAnswerText = node => VariablesWindow.Resolve(node.Text);
        // A reload reads the files again and pushes the new settings into the launcher and the
        // rebuilt tree into the editor.
        main.ReloadRequested += () =>
        {
            data.Load();
            main.Settings = data.Settings;
            editor.BuildTree();
        };
        // The diagnostic log and keep-on-top follow their settings from the start on.
        void ApplySettings()
        {
            DebugLog.Enabled = main.DiagnosticLogEnabled;
            window.Topmost = !main.TopOverlayDisabled;
        }
        ApplySettings();
        main.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(MainViewModel.DiagnosticLogEnabled) or nameof(MainViewModel.TopOverlayDisabled)) ApplySettings();
        };
        _hooks = new InputHookService(main, data, search, window);
        window.ShowOverlay();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _hooks?.Dispose();
        _editor?.FlushSave();
        base.OnExit(e);
    }
}
