using Avalonia.Media;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// One DMX address cell of the service mode (App.8's "ServiceAddressTemplate" shows
/// "Address:" and the value).
/// </summary>
public partial class ServiceModeAddressViewModel : ViewModelBase
{
    [Reactive] private int _address;
    [Reactive] private byte _value;

    /// <summary>The colour of the lamp this channel belongs to (overflow preview); null = divider colour.</summary>
    [Reactive] private IBrush? _brush;

    /// <summary>Picked in the address grid of the by-address and list-selection tasks.</summary>
    [Reactive] private bool _isSelected;
}
