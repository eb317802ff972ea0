using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;

namespace Talneto.ControlX.UIClient.Service.Interfaces;

/// <summary>
/// The broker connection: log in and out, list the controller services that send heartbeats,
/// and open one of them.
/// </summary>
public interface IClientService
{
    bool IsLogined { get; }

    bool IsConnected { get; }

    event EventHandler<bool>? LoginedChanged;

    event EventHandler<bool>? ConnectedChanged;

    event EventHandler<CollectionChangedEventArgs<ControlXServiceDescriptor>>? AvailableServicesChanged;

    event EventHandler<ControlXServiceDescriptor>? HealthTimeChanged;

    IReadOnlyList<ControlXServiceDescriptor> AvailableServices { get; }

    Task<ControlXService> CreateControlXService(string name);

    Task Logout();

    Task<MqttLoginResult> LoginAsync(LoginOptions options, CancellationToken cancellationToken = default);
}
