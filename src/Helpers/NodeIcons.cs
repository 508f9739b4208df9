using MajesticHelper.Models;

namespace MajesticHelper.Helpers;

/// <summary>
/// The emoji icons of menu items.
/// </summary>
public static class NodeIcons
{
    /// <summary>
    /// The icons that the editor's picker offers.
    /// </summary>
    public static IReadOnlyList<string> Palette { get; } = new[]
    {
        "📁", "💬", "💡", "⌨", "🚫", "⭐", "❗", "❓", "⚠", "🔒", "🔧", "📌",
        "📋", "🚗", "🏠", "💰", "🔫", "👮", "🚑", "🎮", "📞", "⏱", "✅", "❌",
    };

    /// <summary>
    /// The node's own icon when it has one, else the default of its kind.
    /// </summary>
    public static string For(MenuNode node) => !string.IsNullOrWhiteSpace(node.Icon) ? node.Icon : node.Kind switch
    {
        NodeKind.Category => "📁",
        NodeKind.Answer => "💬",
        NodeKind.Hint => "💡",
        NodeKind.Command => "⌨",
        _ => "🚫",
    };
}
