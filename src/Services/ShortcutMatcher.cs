using System.Text;
using MajesticHelper.Models;

namespace MajesticHelper.Services;

/// <summary>
/// Follows the word being typed and tells when it equals the shortcut of an answer or a command.
/// </summary>
public sealed class ShortcutMatcher
{
    private readonly SearchService _search;
    private readonly StringBuilder _word = new();

    public ShortcutMatcher(SearchService search) => _search = search;

    /// <summary>
    /// Adds a typed character; white space starts a new word. Returns the item whose shortcut
    /// equals the whole word typed so far, and then starts a new word, else null.
    /// </summary>
    public MenuNode? Feed(char c)
    {
        if (char.IsWhiteSpace(c)) { _word.Clear(); return null; }
        _word.Append(c);
        var match = _search.FindShortcut(_word.ToString());
        if (match is not null) _word.Clear();
        return match;
    }

    /// <summary>
    /// Backspace: takes the last character back.
    /// </summary>
    public void Back()
    {
        if (_word.Length > 0) _word.Length--;
    }

    public void Reset() => _word.Clear();
}
