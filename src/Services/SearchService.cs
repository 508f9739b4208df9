using MajesticHelper.Models;

namespace MajesticHelper.Services;

/// <summary>
/// A found node and the names of its ancestors.
/// </summary>
public sealed record SearchResult(MenuNode Node, string Path);

/// <summary>
/// Finds nodes of the document by the words of a query, and lists the favourites.
/// </summary>
public sealed class SearchService
{
    private const string PathSeparator = "  ›  ";
    private readonly DataService _data;

    public SearchService(DataService data) => _data = data;

    public IReadOnlyList<SearchResult> Search(string query, bool strictAnswersOnly) =>
        Search(query, strictAnswersOnly, int.MaxValue, out _);

    /// <summary>
    /// Case-insensitive: every word of the query must occur in the node's name, text, shortcut or
    /// tags. Nodes whose name holds every word come first, each group in document order.
    /// strictAnswersOnly keeps answers and commands only. total counts every match; the list holds
    /// at most limit of them. A blank query finds nothing.
    /// </summary>
    public IReadOnlyList<SearchResult> Search(string query, bool strictAnswersOnly, int limit, out int total)
    {
        var words = query.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var byName = new List<SearchResult>();
        var byOther = new List<SearchResult>();
        if (words.Length > 0)
        {
            foreach (var result in All())
            {
                var node = result.Node;
                if (strictAnswersOnly && !node.IsExpandable) continue;
                if (words.All(w => Has(node.Name, w))) byName.Add(result);
                else if (words.All(w => Has(node.Name, w) || Has(node.Text, w) || Has(node.Shortcut, w) || Has(node.Tags, w))) byOther.Add(result);
            }
        }
        total = byName.Count + byOther.Count;
        return byName.Concat(byOther).Take(limit).ToList();
    }

    /// <summary>
    /// The favourite nodes in document order.
    /// </summary>
    public IReadOnlyList<SearchResult> Favorites() => All().Where(r => r.Node.IsFavorite).ToList();

    /// <summary>
    /// The favourites menu: the favourite answers and commands, most used first when usageSort
    /// (ties and otherwise in document order), at most count of them.
    /// </summary>
    public IReadOnlyList<SearchResult> MenuFavorites(int count, bool usageSort)
    {
        var favorites = Favorites().Where(f => f.Node.IsExpandable);
        return (usageSort ? favorites.OrderByDescending(f => f.Node.UseCount) : favorites).Take(count).ToList();
    }

    /// <summary>
    /// The first answer or command in document order whose shortcut equals the word, ignoring case.
    /// </summary>
    public MenuNode? FindShortcut(string word) =>
        All().Select(r => r.Node).FirstOrDefault(n => n.IsExpandable && string.Equals(n.Shortcut?.Trim(), word, StringComparison.OrdinalIgnoreCase));

    private static bool Has(string? field, string word) => field?.Contains(word, StringComparison.OrdinalIgnoreCase) == true;

    /// <summary>
    /// Every node of the document, depth first, each with its path. A path is joined once for the
    /// children of a node, not again for each of them.
    /// </summary>
    private IEnumerable<SearchResult> All() => Walk(_data.Document.Roots, null);

    private static IEnumerable<SearchResult> Walk(List<MenuNode> nodes, string? path)
    {
        foreach (var node in nodes)
        {
            yield return new SearchResult(node, path ?? string.Empty);
            if (node.Children.Count == 0) continue;
            foreach (var r in Walk(node.Children, path is null ? node.Name : path + PathSeparator + node.Name)) yield return r;
        }
    }
}
