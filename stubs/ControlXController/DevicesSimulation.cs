// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The project's Art-Net devices, kept in memory (the stand-in never contacts them; their addresses are from the
// documentation range 192.0.2.0/24). Published retained:
//   .../ccx/project/devices/<id>       JSON DeviceDto {Id, Name, IPAddress, Universes: [uid or null per port]}
// Commands (not retained, from the client):
//   .../ccx/project/devices/add        JSON DeviceDto (Id 0): stored under the next id and published
//   .../ccx/project/devices/0/edit     JSON DeviceDto, the id in the body: replaces the stored device, re-published
//   .../ccx/project/devices/delete     id text: removed, its topic cleared with an empty retained message
using System.Globalization;
using MQTTnet;
using Talneto.ControlX.Data.ProjectDto;

namespace ControlXController;

public sealed class DevicesSimulation : IControllerComponent
{
    private const string Source = "Devices";

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private readonly Dictionary<int, DeviceDto> _devices = new()
    {
        [1] = new DeviceDto { Id = 1, Name = "Facade node", IPAddress = "192.0.2.11", Universes = [1, 2, null, null] },
        [2] = new DeviceDto { Id = 2, Name = "Roof node", IPAddress = "192.0.2.12", Universes = [3, 4] },
    };

    public DevicesSimulation(ControllerLink link, HistoryLog history)
    {
        _link = link;
        _history = history;
    }

    /// <summary>Called when a device is added or deleted (the project's totals follow it).</summary>
    public Func<Task>? CountsChanged { get; set; }

    public IReadOnlyList<DeviceDto> Devices => _devices.Values.ToList();

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("ccx/project/devices/add", OnAddAsync);
        await _link.SubscribeAsync("ccx/project/devices/+/edit", OnEditAsync);
        await _link.SubscribeAsync("ccx/project/devices/delete", OnDeleteAsync);

        foreach (var device in _devices.Values)
            await PublishAsync(device);
    }

    private async Task OnAddAsync(MqttApplicationMessage message)
    {
        var device = _link.ReadJson<DeviceDto>(message);
        if (device == null)
            return;
        device.Id = _devices.Count == 0 ? 1 : _devices.Keys.Max() + 1;
        _devices[device.Id] = device;
        await PublishAsync(device);
        await _history.InfoAsync(Source, $"Device \"{device.Name}\" ({device.IPAddress}) added");
        if (CountsChanged != null)
            await CountsChanged();
    }

    private async Task OnEditAsync(MqttApplicationMessage message)
    {
        var device = _link.ReadJson<DeviceDto>(message);
        if (device == null)
            return;
        if (!_devices.ContainsKey(device.Id))
        {
            await _history.WarningAsync(Source, $"Device {device.Id} not found");
            return;
        }
        _devices[device.Id] = device;
        await PublishAsync(device);
        await _history.InfoAsync(Source, $"Device \"{device.Name}\" ({device.IPAddress}) changed");
    }

    private async Task OnDeleteAsync(MqttApplicationMessage message)
    {
        var text = message.ConvertPayloadToString();
        if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) || !_devices.Remove(id, out var device))
        {
            await _history.WarningAsync(Source, $"Device \"{text}\" not found");
            return;
        }
        await _link.ClearAsync($"ccx/project/devices/{id}");
        await _history.WarningAsync(Source, $"Device \"{device.Name}\" ({device.IPAddress}) deleted");
        if (CountsChanged != null)
            await CountsChanged();
    }

    private Task PublishAsync(DeviceDto device) => _link.PublishJsonAsync($"ccx/project/devices/{device.Id}", device);
}
