namespace MajesticHelper.Models;

/// <summary>
/// The contents of data.json: the menu tree and the admin command list.
/// </summary>
public sealed class MenuDocument
{
    public List<MenuNode> Roots { get; set; } = new();
    public List<string> AdminCommands { get; set; } = new();
}
