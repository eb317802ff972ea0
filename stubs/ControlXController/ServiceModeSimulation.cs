// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Service mode: the client sends a frame for chosen universes on .../ccx/service/set (JSON ServiceModeDataDto
// {UniversesList, Data: base64}); the stand-in keeps it as the live output and echoes it, not retained, on
// .../ccx/service/data as a JSON string holding the base64 of Data (e.g. "AAEC..."). Frames come several times a
// second, so they are not recorded in the history.
using MQTTnet;
using Talneto.ControlX.Data.ServiceDto;

namespace ControlXController;

public sealed class ServiceModeSimulation : IControllerComponent
{
    private readonly ControllerLink _link;

    public ServiceModeSimulation(ControllerLink link)
    {
        _link = link;
    }

    /// <summary>The last frame received, or null before the first.</summary>
    public ServiceModeDataDto? Output { get; private set; }

    public Task StartAsync() => _link.SubscribeAsync("ccx/service/set", OnSetAsync);

    private async Task OnSetAsync(MqttApplicationMessage message)
    {
        var data = _link.ReadJson<ServiceModeDataDto>(message);
        if (data == null)
            return;
        Output = data;
        await _link.PublishJsonAsync("ccx/service/data", data.Data, retain: false);
    }
}
