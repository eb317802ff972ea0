using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// A running scenario (action) of a group, as App.axaml's template and the service screen's
/// group overview show it.
/// </summary>
public partial class PlayerTaskViewModel : ViewModelBase
{
    [Reactive] private string _name = string.Empty;
    [Reactive] private bool _isDone;
    [Reactive] private string _lastStatus = string.Empty;
    [Reactive] private int _level;
    [Reactive] private bool _isActive;
}
