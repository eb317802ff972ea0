// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Starts the broker and one simulated controller service connected to it; tests use it in-process.
// The service is one shared connection (ControllerLink) and one component per area; to add an area, build it in
// StartAsync and add it to the components list.
namespace ControlXController;

public sealed class ControllerHost : IAsyncDisposable
{
    private readonly List<IControllerComponent> _components;

    private ControllerHost(ControllerOptions options, BrokerHost broker, ControllerLink link, List<IControllerComponent> components)
    {
        Options = options;
        Broker = broker;
        Link = link;
        _components = components;
    }

    public ControllerOptions Options { get; }
    public BrokerHost Broker { get; }
    public ControllerLink Link { get; }

    /// <summary>The state area (v1/state/*).</summary>
    public SimulatedController Controller => Component<SimulatedController>();
    public HistoryLog History => Component<HistoryLog>();
    public ProjectSimulation Project => Component<ProjectSimulation>();
    public GroupsSimulation Groups => Component<GroupsSimulation>();
    public DevicesSimulation Devices => Component<DevicesSimulation>();
    public SchedulerSimulation Scheduler => Component<SchedulerSimulation>();
    public SettingsSimulation Settings => Component<SettingsSimulation>();
    public ServiceModeSimulation ServiceMode => Component<ServiceModeSimulation>();
    public FileExchangeSimulation FileExchange => Component<FileExchangeSimulation>();

    /// <summary>The actual TCP port (also when <see cref="ControllerOptions.TcpPort"/> was 0).</summary>
    public int TcpPort => Broker.TcpPort;

    /// <summary>The actual WebSocket port (also when <see cref="ControllerOptions.WsPort"/> was 0).</summary>
    public int WsPort => Broker.WsPort;

    public string WebSocketUri => $"ws://127.0.0.1:{WsPort}/mqtt";

    public T Component<T>() where T : IControllerComponent => _components.OfType<T>().Single();

    public static async Task<ControllerHost> StartAsync(ControllerOptions options)
    {
        var broker = await BrokerHost.StartAsync(options.TcpPort, options.WsPort, options.User, options.Password);
        ControllerLink? link = null;
        var components = new List<IControllerComponent>();
        try
        {
            link = await ControllerLink.ConnectAsync(broker.TcpPort, options);
            var history = new HistoryLog(link);
            var groups = new GroupsSimulation(link, history);
            var devices = new DevicesSimulation(link, history);
            components.AddRange(
            [
                history,
                new SimulatedController(link, history),
                new ProjectSimulation(link, history, groups, devices),
                groups,
                devices,
                new SchedulerSimulation(link, history),
                new SettingsSimulation(link, history),
                new ServiceModeSimulation(link),
            ]);
            components.Add(new FileExchangeSimulation(link, history, components.OfType<ProjectSimulation>().Single()));
            foreach (var component in components)
                await component.StartAsync();
            return new ControllerHost(options, broker, link, components);
        }
        catch
        {
            if (link != null)
                await StopAsync(link, components);
            await broker.DisposeAsync();
            throw;
        }
    }

    private static async Task StopAsync(ControllerLink link, List<IControllerComponent> components)
    {
        link.Stop();
        foreach (var component in Enumerable.Reverse(components))
            if (component is IAsyncDisposable disposable)
                await disposable.DisposeAsync();
        await link.DisposeAsync();
    }

    public async ValueTask DisposeAsync()
    {
        await StopAsync(Link, _components);
        await Broker.DisposeAsync();
    }
}
