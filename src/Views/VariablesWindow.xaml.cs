using System.Windows;
using System.Windows.Input;
using MajesticHelper.Services;

namespace MajesticHelper.Views;

/// <summary>
/// Asks for the values of an answer's {name} placeholders.
/// </summary>
public partial class VariablesWindow : Window
{
    private readonly List<VariableField> _fields;

    private VariablesWindow(IEnumerable<string> names)
    {
        InitializeComponent();
        _fields = names.Select(n => new VariableField { Name = n }).ToList();
        FieldList.ItemsSource = _fields;
        Loaded += (_, _) => MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }

    /// <summary>
    /// Text without placeholders comes back as it stands, with no dialog. Otherwise the text with
    /// the values filled in, or null when the dialog is cancelled.
    /// </summary>
    public static string? Resolve(string? text)
    {
        if (text is null || !VariableService.HasVariables(text)) return text ?? string.Empty;
        var window = new VariablesWindow(VariableService.ExtractVariables(text));
        if (Application.Current.MainWindow is { IsVisible: true } owner) window.Owner = owner;
        return window.ShowDialog() == true ? VariableService.Apply(text, window._fields.ToDictionary(f => f.Name, f => f.Value)) : null;
    }

    private void Ok_Click(object sender, RoutedEventArgs e) => DialogResult = true;
}

/// <summary>A placeholder's name and the value typed for it.</summary>
public sealed class VariableField
{
    public required string Name { get; init; }
    public string Value { get; set; } = string.Empty;
}
