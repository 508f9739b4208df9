namespace MajesticHelper.ViewModels;

/// <summary>
/// A row of the editor's search results: the found node and where it stands.
/// </summary>
public sealed class EditorSearchRow
{
    public required NodeViewModel Node { get; init; }
    public required string Path { get; init; }
}
