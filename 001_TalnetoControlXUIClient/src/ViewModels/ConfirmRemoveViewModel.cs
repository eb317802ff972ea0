namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The question of a remove confirmation; ConfirmRemoveView closes the dialog with "Ok" or "Cancel".
/// Items, when given, are listed under the message (e.g. the names of what is removed).
/// </summary>
public class ConfirmRemoveViewModel : ViewModelBase
{
    public string Message { get; set; } = string.Empty;
    public List<string> Items { get; set; } = new();
}
