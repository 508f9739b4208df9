/*
 * Tests SearchService over a small fixed tree: one category holding a hint, an answer, and a
 * subcategory with a command. The DataService's document is filled in memory and is never loaded
 * or saved.
 */
using MajesticHelper.Models;
using MajesticHelper.Services;

namespace Overlay.Tests;

public sealed class SearchServiceTests
{
    private readonly DataService _data = new(Path.GetTempPath());
    private readonly SearchService _search;

    public SearchServiceTests()
    {
        _search = new SearchService(_data);
        _data.Document.Roots.Add(new MenuNode
        {
            Kind = NodeKind.Category, Name = "Правила",
            Children =
            {
                new() { Kind = NodeKind.Hint, Name = "Оскорбление", Text = "Мут на 30 минут", IsFavorite = true },
                new() { Kind = NodeKind.Answer, Name = "Ответ про мут", Text = "Вы получили мут", Tags = "наказание" },
                new() { Kind = NodeKind.Category, Name = "Мут", Children = { new() { Kind = NodeKind.Command, Name = "Выдать", Text = "/мут |", Shortcut = "мт", IsFavorite = true } } },
            },
        });
    }

    private static string[] Names(IEnumerable<SearchResult> results) => results.Select(r => r.Node.Name).ToArray();

    [Fact]
    public void NameMatchesComeFirstThenTheRestEachInDocumentOrder()
    {
        // 'МУТ' matches two names in any case, while the hint and the command match only through
        // their text and therefore come after them.
        Assert.Equal(new[] { "Ответ про мут", "Мут", "Оскорбление", "Выдать" }, Names(_search.Search("МУТ", false)));
        // Every word must match; only the answer has both, the second one through its tags.
        Assert.Equal(new[] { "Ответ про мут" }, Names(_search.Search("мут наказание", false)));
        Assert.Equal(new[] { "Выдать" }, Names(_search.Search("мт", false)));
        Assert.Empty(_search.Search("  ", false));
    }

    [Fact]
    public void LimitCutsTheListButNotTheTotal()
    {
        var results = _search.Search("мут", false, 2, out var total);
        Assert.Equal(2, results.Count);
        // total counts all four matches even though only two are returned.
        Assert.Equal(4, total);
    }

    [Fact]
    public void StrictKeepsAnswersAndCommands()
    {
        // Strict mode drops the hint and the category from the same query.
        Assert.Equal(new[] { "Ответ про мут", "Выдать" }, Names(_search.Search("мут", true)));
    }

    [Fact]
    public void FavoritesComeInDocumentOrderWithTheirPaths()
    {
        var favorites = _search.Favorites();
        Assert.Equal(new[] { "Оскорбление", "Выдать" }, Names(favorites));
        // A path names the node's ancestors, joined by ' › ', and leaves out the node itself.
        Assert.Equal(new[] { "Правила", "Правила  ›  Мут" }, favorites.Select(f => f.Path));
    }

    [Fact]
    public void MenuFavoritesKeepAnswersAndCommandsMostUsedFirstAndCut()
    {
        var extra = new MenuNode { Kind = NodeKind.Answer, Name = "Частый", IsFavorite = true, UseCount = 3 };
        _data.Document.Roots.Add(extra);
        // Menu favorites leave out the hint. With usageSort the node with UseCount 3 comes first,
        // and a limit of 1 keeps only it.
        Assert.Equal(new[] { "Выдать", "Частый" }, Names(_search.MenuFavorites(5, usageSort: false)));
        Assert.Equal(new[] { "Частый" }, Names(_search.MenuFavorites(1, usageSort: true)));
    }
}
