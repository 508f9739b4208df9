using System.Text.RegularExpressions;

namespace MajesticHelper.Services;

/// <summary>
/// The {name} placeholders of an answer's text, asked for when it is copied.
/// </summary>
public static class VariableService
{
    private static readonly Regex Placeholder = new(@"\{([^{}\r\n]+)\}");

    public static bool HasVariables(string? text) => text is not null && Placeholder.IsMatch(text);

    /// <summary>
    /// The distinct placeholder names in order of first use.
    /// </summary>
    public static IReadOnlyList<string> ExtractVariables(string? text) =>
        text is null ? Array.Empty<string>() : Placeholder.Matches(text).Select(m => m.Groups[1].Value).Distinct().ToList();

    /// <summary>
    /// Puts each value in place of its placeholder; placeholders without a value stay as they are.
    /// </summary>
    public static string Apply(string text, IReadOnlyDictionary<string, string> values) =>
        Placeholder.Replace(text, m => values.TryGetValue(m.Groups[1].Value, out var v) ? v : m.Value);
}
