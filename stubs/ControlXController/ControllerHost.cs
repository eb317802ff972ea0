// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Starts the broker and one simulated controller service connected to it; tests use it in-process.
namespace ControlXController;

public sealed class ControllerHost : IAsyncDisposable
{
    private ControllerHost(ControllerOptions options, BrokerHost broker, SimulatedController controller)
    {
        Options = options;
        Broker = broker;
        Controller = controller;
    }

    public ControllerOptions Options { get; }
    public BrokerHost Broker { get; }
    public SimulatedController Controller { get; }

    /// <summary>The actual TCP port (also when <see cref="ControllerOptions.TcpPort"/> was 0).</summary>
    public int TcpPort => Broker.TcpPort;

    /// <summary>The actual WebSocket port (also when <see cref="ControllerOptions.WsPort"/> was 0).</summary>
    public int WsPort => Broker.WsPort;

    public string WebSocketUri => $"ws://127.0.0.1:{WsPort}/mqtt";

    public static async Task<ControllerHost> StartAsync(ControllerOptions options)
    {
        var broker = await BrokerHost.StartAsync(options.TcpPort, options.WsPort, options.User, options.Password);
        try
        {
            var controller = await SimulatedController.StartAsync(broker.TcpPort, options);
            return new ControllerHost(options, broker, controller);
        }
        catch
        {
            await broker.DisposeAsync();
            throw;
        }
    }

    public async ValueTask DisposeAsync()
    {
        await Controller.DisposeAsync();
        await Broker.DisposeAsync();
    }
}
