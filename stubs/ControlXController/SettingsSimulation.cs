// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The controller's settings, kept in memory. Published retained:
//   .../ccx/settings            JSON ClientConfigDto (through ControlXDTOSerizationContext.Default.ClientConfigDto)
//   .../ccx/settings/sync       "True"/"False"   (Art-Net sync)
//   .../ccx/settings/broadcast  "True"/"False"   (Art-Net broadcast)
//   .../ccx/settings/ip         IP text          (Art-Net output address; starts as this machine's first non-loopback IPv4 address)
//   .../ccx/settings/partsize   integer text     (upload part size in bytes)
//   .../ccx/settings/timeout    integer text     (seconds)
//   .../ccx/settings/available  JSON List<LanInfoDto> of this machine's real network interfaces (one entry per IPv4
//                               address; the stand-in only reports them and connects nowhere)
// Commands: .../ccx/settings/<name>/set with the same text; the value is re-published only when it changes (the
// client writes every received value back once, so this ends the loop). .../ccx/settings/on (JSON ClientConfigDto)
// replaces the settings object and re-publishes it.
// RPC (MqttMessageDispatcher's format): a request on .../ccx/rpc/testcommand/GetAvailableIps is answered on its MQTT 5
// ResponseTopic with the same CorrelationData, payload JSON List<LanInfoDto>, no "reason" property (= Ok).
using System.Globalization;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;
using Talneto.ControlX.Data;
using Talneto.ControlX.Data.ServiceDto;

namespace ControlXController;

public sealed class SettingsSimulation : IControllerComponent
{
    private const string Source = "Settings";

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private readonly Dictionary<string, string> _values;

    public SettingsSimulation(ControllerLink link, HistoryLog history)
    {
        _link = link;
        _history = history;
        _values = new Dictionary<string, string>
        {
            ["sync"] = bool.TrueString,
            ["broadcast"] = bool.FalseString,
            ["ip"] = AvailableIps().OrderBy(i => i.IsLoopback).Select(i => i.Address).FirstOrDefault() ?? IPAddress.Loopback.ToString(),
            ["partsize"] = 1048576.ToString(CultureInfo.InvariantCulture),
            ["timeout"] = 3.ToString(CultureInfo.InvariantCulture),
        };
    }

    public ClientConfigDto Config { get; private set; } = new();

    /// <summary>How long the GetAvailableIps RPC waits before it answers (zero: at once).</summary>
    public TimeSpan AvailableIpsDelay { get; set; }

    /// <summary>The current value text of sync, broadcast, ip, partsize or timeout.</summary>
    public string this[string name] => _values[name];

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("ccx/settings/+/set", OnSetAsync);
        await _link.SubscribeAsync("ccx/settings/on", OnConfigAsync);
        await _link.SubscribeAsync("ccx/rpc/testcommand/GetAvailableIps", OnGetAvailableIpsAsync);

        await PublishConfigAsync();
        foreach (var (name, value) in _values)
            await _link.PublishAsync($"ccx/settings/{name}", value);
        await _link.PublishJsonAsync("ccx/settings/available", AvailableIps());
    }

    /// <summary>This machine's IPv4 addresses with their interfaces (NetworkInterface.GetAllNetworkInterfaces).</summary>
    public static List<LanInfoDto> AvailableIps() =>
        NetworkInterface.GetAllNetworkInterfaces()
            .SelectMany(ni => ni.GetIPProperties().UnicastAddresses
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => new LanInfoDto(a.Address.ToString(), ni.Name, ni.Description, ni.NetworkInterfaceType,
                    ni.OperationalStatus, ni.Speed, ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)))
            .ToList();

    private async Task OnSetAsync(MqttApplicationMessage message)
    {
        var name = message.Topic.Split('/')[^2];
        var value = message.ConvertPayloadToString() ?? string.Empty;
        if (!_values.TryGetValue(name, out var current))
            return;
        var valid = name switch
        {
            "sync" or "broadcast" => bool.TryParse(value, out _),
            "ip" => IPAddress.TryParse(value, out _),
            _ => int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out _),
        };
        if (!valid)
        {
            await _history.WarningAsync(Source, $"\"{value}\" is not a valid {name} setting");
            return;
        }
        if (name is "sync" or "broadcast")
            value = bool.Parse(value).ToString();
        if (value == current)
            return;
        _values[name] = value;
        await _link.PublishAsync($"ccx/settings/{name}", value);
        await _history.InfoAsync(Source, $"Setting {name} changed to {value}");
    }

    private async Task OnConfigAsync(MqttApplicationMessage message)
    {
        var config = JsonSerializer.Deserialize(message.ConvertPayloadToString() ?? string.Empty, ControlXDTOSerizationContext.Default.ClientConfigDto);
        if (config == null)
            return;
        Config = config;
        await PublishConfigAsync();
        await _history.InfoAsync(Source, "Settings replaced");
    }

    private async Task OnGetAvailableIpsAsync(MqttApplicationMessage request)
    {
        if (string.IsNullOrEmpty(request.ResponseTopic))
            return;
        if (AvailableIpsDelay > TimeSpan.Zero)
            await Task.Delay(AvailableIpsDelay);
        await _link.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(request.ResponseTopic)
            .WithPayload(JsonSerializer.Serialize(AvailableIps(), _link.Json))
            .WithCorrelationData(request.CorrelationData)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .Build());
    }

    private Task PublishConfigAsync() =>
        _link.PublishAsync("ccx/settings", JsonSerializer.Serialize(Config, ControlXDTOSerizationContext.Default.ClientConfigDto));
}
