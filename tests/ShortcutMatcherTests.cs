/*
 * Tests ShortcutMatcher by feeding text one character at a time and keeping the last result, which
 * is the match reported on the final keystroke.
 */
using MajesticHelper.Models;
using MajesticHelper.Services;

namespace Overlay.Tests;

public sealed class ShortcutMatcherTests
{
    private readonly ShortcutMatcher _matcher;
    private readonly MenuNode _answer = new() { Kind = NodeKind.Answer, Name = "Привет", Text = "Здравствуйте!", Shortcut = "Пр " };

    public ShortcutMatcherTests()
    {
        var data = new DataService(Path.GetTempPath());
        data.Document.Roots.Add(new MenuNode { Kind = NodeKind.Hint, Name = "Подсказка", Shortcut = "под" });
        data.Document.Roots.Add(_answer);
        _matcher = new ShortcutMatcher(new SearchService(data));
    }

    private MenuNode? Type(string text)
    {
        MenuNode? last = null;
        foreach (var c in text) last = _matcher.Feed(c);
        return last;
    }

    [Fact]
    public void TheWholeWordMatchesAnAnswerShortcutIgnoringCase()
    {
        // The shortcut matches as a whole word after a space, in any case, while a hint's shortcut
        // gives null.
        Assert.Same(_answer, Type("ок пР"));
        Assert.Null(Type("под"));
    }

    [Fact]
    public void BackspaceTakesOneCharacterBack()
    {
        Type("пх");
        _matcher.Back();
        // After 'пх' and one Back the matcher holds 'п', so 'р' completes the shortcut.
        Assert.Same(_answer, Type("р"));
    }

    [Fact]
    public void ResetAndLongerWordsPreventAMatch()
    {
        Type("п");
        _matcher.Reset();
        Assert.Null(Type("р"));
        // 'апр' ends with the shortcut but is a longer word, so it does not match.
        Assert.Null(Type(" апр"));
    }
}
