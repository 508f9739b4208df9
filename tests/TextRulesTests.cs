/*
 * Tests the static helpers for {name} placeholders and for the '|' cursor marker in command text.
 */
using MajesticHelper.Services;

namespace Overlay.Tests;

public sealed class TextRulesTests
{
    [Fact]
    public void VariablesAreListedOnceInOrderAndFilled()
    {
        const string text = "Привет, {ник}! Жду в {место}, {ник}.";
        Assert.True(VariableService.HasVariables(text));
        Assert.False(VariableService.HasVariables("без переменных"));
        Assert.Equal(new[] { "ник", "место" }, VariableService.ExtractVariables(text));
        // A name without a value stays as written, and a repeated name is filled at every place it
        // occurs.
        Assert.Equal("Привет, Иван! Жду в {место}, Иван.", VariableService.Apply(text, new Dictionary<string, string> { ["ник"] = "Иван" }));
    }

    [Fact]
    public void StripRemovesTheCursorMarker()
    {
        Assert.Equal("/pm  текст", CommandMarker.Strip("/pm | текст"));
        Assert.Equal("", CommandMarker.Strip(null));
    }

    [Fact]
    public void CaretGoesBackToWhereTheMarkerStood()
    {
        // The caret goes back by the characters after the marker: '/pm | текст' has six after it,
        // and text without a marker gives 0.
        Assert.Equal(6, CommandMarker.CaretBack("/pm | текст"));
        Assert.Equal(0, CommandMarker.CaretBack("/report"));
    }
}
