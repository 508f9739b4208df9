/*
 * Tests DataService against a fresh temporary folder that is deleted on Dispose. The tests cover
 * loading with no files, saving and reloading, auto-fill of blank fields, backups, and export
 * followed by merge or replace import. Loaded builds a new service and loads it, so a second call
 * reads back what an earlier instance wrote to disk.
 */
using MajesticHelper.Models;
using MajesticHelper.Services;

namespace Overlay.Tests;

public sealed class DataServiceTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own folder.
    /// </summary>
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    private DataService Loaded()
    {
        var data = new DataService(_folder);
        data.Load();
        return data;
    }

    private static MenuNode Category(string name, params MenuNode[] children) =>
        new() { Kind = NodeKind.Category, Name = name, Children = children.ToList() };

    [Fact]
    public void MissingFilesGiveAnEmptyDocumentAndDefaultSettings()
    {
        var data = Loaded();
        Assert.Empty(data.Document.Roots);
        Assert.Equal(0x09u, data.Settings.OpenHotkeyVk);
        Assert.True(data.Settings.TextExpansionEnabled);
    }

    [Fact]
    public void SavedDocumentAndSettingsLoadBackWithKindsByName()
    {
        var data = Loaded();
        data.Document.Roots.Add(Category("Правила", new MenuNode { Kind = NodeKind.Command, Name = "Кик", Text = "/kick |", Shortcut = "кк", IsFavorite = true }));
        data.Document.AdminCommands.Add("/tp 1");
        data.Settings.AdminDelayMs = 500;
        data.Save();
        data.SaveSettings();

        var text = File.ReadAllText(Path.Combine(_folder, "data.json"));
        // Kinds are written as names, not numbers, and the derived IsLeaf flag is not written at
        // all.
        Assert.Contains("\"Command\"", text);
        Assert.DoesNotContain("IsLeaf", text);
        var again = Loaded();
        var command = again.Document.Roots[0].Children[0];
        Assert.Equal(("/kick |", "кк", true), (command.Text, command.Shortcut, command.IsFavorite));
        Assert.Equal(NodeKind.Command, command.Kind);
        Assert.Equal(new[] { "/tp 1" }, again.Document.AdminCommands);
        Assert.Equal(500, again.Settings.AdminDelayMs);
    }

    [Fact]
    public void AutoFillGivesBlankFieldsTheDefaultsOfTheirKindUnlessTurnedOff()
    {
        var data = Loaded();
        // A name of one space counts as blank: with autoFill off it is kept, and with it on it is
        // replaced.
        var hint = new MenuNode { Kind = NodeKind.Hint, Name = " " };
        data.Document.Roots.Add(Category("", hint));
        data.Save(autoFill: false);
        Assert.Equal(" ", hint.Name);

        data.Save();
        Assert.Equal("Новая категория", data.Document.Roots[0].Name);
        // Auto-fill gives the category a name but no text, while the hint gets both.
        Assert.Null(data.Document.Roots[0].Text);
        Assert.Equal(("Новая подсказка", "Новый текст подсказки"), (hint.Name, hint.Text));
    }

    [Fact]
    public void BackupOnSaveKeepsThePreviousFileAndCreateBackupCopiesIntoBackups()
    {
        var data = Loaded();
        data.Document.Roots.Add(Category("Первая"));
        data.Save();
        data.Document.Roots[0].Name = "Вторая";
        // createBackup keeps the file as it was before this save in data.json.bak, so that file
        // still holds the first name.
        data.Save(createBackup: true);
        Assert.Contains("Первая", File.ReadAllText(Path.Combine(_folder, "data.json.bak")));

        // CreateBackup copies the current file into a backups subfolder, where exactly one file is
        // expected.
        data.CreateBackup();
        var backup = Assert.Single(Directory.GetFiles(Path.Combine(_folder, "backups")));
        Assert.Contains("Вторая", File.ReadAllText(backup));
    }

    [Fact]
    public void ExportOfChosenRootsImportsByMergeAndByReplace()
    {
        var data = Loaded();
        data.Document.Roots.AddRange(new[] { Category("А"), Category("Б", Category("Б1")) });
        var file = Path.Combine(_folder, "export.json");
        data.ExportTo(file, new[] { data.Document.Roots[1] });
        var changes = 0;
        data.Changed += () => changes++;

        // A merge appends the imported roots after the existing ones, even when names repeat, and
        // keeps their children.
        data.MergeDocument(data.LoadDocumentFrom(file));
        Assert.Equal(new[] { "А", "Б", "Б" }, data.Document.Roots.Select(r => r.Name));
        Assert.Equal("Б1", data.Document.Roots[2].Children[0].Name);

        data.ImportReplace(data.LoadDocumentFrom(file));
        // Reading the file back with a fresh instance shows that ImportReplace also saved to disk,
        // and Changed fired once per import.
        Assert.Equal(new[] { "Б" }, Loaded().Document.Roots.Select(r => r.Name));
        Assert.Equal(2, changes);
    }
}
