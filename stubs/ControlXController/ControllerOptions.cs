// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Settings of the stand-in: broker ports and login, and the simulated service's id and names.
namespace ControlXController;

public sealed class ControllerOptions
{
    /// <summary>MQTT over TCP on 127.0.0.1; 0 picks a free port (see <see cref="ControllerHost.TcpPort"/>).</summary>
    public int TcpPort { get; init; }

    /// <summary>MQTT over WebSocket (ws://127.0.0.1:port/mqtt); 0 picks a free port (see <see cref="ControllerHost.WsPort"/>).</summary>
    public int WsPort { get; init; }

    public string User { get; init; } = "cx";
    public string Password { get; init; } = "cx";

    /// <summary>Service id: the topic segment after talneto/cx.</summary>
    public string ServiceId { get; init; } = "hall";

    /// <summary>Friendly name published on .../v1/state/servicename.</summary>
    public string ServiceName { get; init; } = "Main hall";

    public string ProjectName { get; init; } = "Demo project";
    public string Version { get; init; } = "1.0.0-standin";

    /// <summary>How often .../v1/state/health is refreshed.</summary>
    public TimeSpan HealthInterval { get; init; } = TimeSpan.FromSeconds(2);
}
