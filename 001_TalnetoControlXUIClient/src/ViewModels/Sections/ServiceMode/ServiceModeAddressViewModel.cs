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
}
