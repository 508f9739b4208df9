using System.IO;
using System.Windows;
using MajesticHelper.Services;
using MajesticHelper.ViewModels;

namespace MajesticHelper;

/// <summary>
/// The entry point: loads the data folder and joins the services, the view models and the windows.
/// </summary>
public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        var data = new DataService(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "OverlayHelper"));
        data.Load();
        DebugLog.Folder = data.Folder;
        var search = new SearchService(data);
        var main = new MainViewModel(data, search) { Settings = data.Settings, PersistSettings = data.SaveSettings };
        var editor = new EditorViewModel(data, search);
    }
}
