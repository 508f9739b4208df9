using MajesticHelper.Helpers;

namespace MajesticHelper.ViewModels;

/// <summary>
/// One of the admin list's command slots. Each change of the text is reported to the owner.
/// </summary>
public sealed class AdminSlot : ObservableObject
{
    private readonly Action _onChanged;

    public AdminSlot(int index, string text, Action onChanged)
    {
        Index = index;
        _text = text;
        _onChanged = onChanged;
    }

    public int Index { get; }

    private string _text;
    public string Text { get => _text; set { if (SetProperty(ref _text, value)) _onChanged(); } }
}
