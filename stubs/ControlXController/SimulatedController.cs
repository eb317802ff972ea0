// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The simulated controller's state (talneto/cx/<id>/v1/state/*, all retained): health (DateTimeOffset "O",
// refreshed every HealthInterval), version, servicename, projectname (text), dmx (integer DmxPlayerState),
// scheduler and busy ("1"/"0"), startat (DateTimeOffset "O"), license (JSON LicenseInfoDto) and hardware
// (JSON HardwareInfoDto, SystemInfo from this machine). The project (v1/state/project) belongs to ProjectSimulation.
// It applies the state setters (.../dmx/set, .../scheduler/set, .../servicename/set) by changing its in-memory
// state and re-publishing the read topic. It never talks to a device.
using System.Globalization;
using System.Runtime.InteropServices;
using MQTTnet;
using Talneto.ControlX.Data.ServiceDto;

namespace ControlXController;

public sealed class SimulatedController : IControllerComponent, IAsyncDisposable
{
    public const string RootTopic = ControllerLink.RootTopic;

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private readonly ControllerOptions _options;
    private Task _healthLoop = Task.CompletedTask;

    public SimulatedController(ControllerLink link, HistoryLog history)
    {
        _link = link;
        _history = history;
        _options = link.Options;
        ServiceName = _options.ServiceName;
        ProjectName = _options.ProjectName;
    }

    public string ServiceId => _options.ServiceId;
    public string ServiceName { get; private set; }
    public string ProjectName { get; private set; }
    public string Version => _options.Version;
    /// <summary>DmxPlayerState as an integer: Stopped = 0, Playing = 1, Paused = 2.</summary>
    public int DmxState { get; private set; }
    public bool SchedulerOn { get; private set; }
    public bool Busy { get; private set; }
    public DateTimeOffset StartAt { get; } = DateTimeOffset.Now;
    public LicenseInfoDto License { get; } = new();
    public HardwareInfoDto Hardware { get; } = new()
    {
        SystemInfo = $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture}), "
                     + $"{Environment.ProcessorCount} processors, .NET {Environment.Version}",
    };

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("v1/state/dmx/set", OnDmxSetAsync);
        await _link.SubscribeAsync("v1/state/scheduler/set", OnSchedulerSetAsync);
        await _link.SubscribeAsync("v1/state/servicename/set", OnServiceNameSetAsync);

        await PublishHealthAsync();
        await PublishStateAsync("version", Version);
        await PublishStateAsync("servicename", ServiceName);
        await PublishStateAsync("projectname", ProjectName);
        await PublishStateAsync("dmx", DmxState.ToString(CultureInfo.InvariantCulture));
        await PublishStateAsync("scheduler", SchedulerOn ? "1" : "0");
        await PublishStateAsync("busy", Busy ? "1" : "0");
        await PublishStateAsync("startat", StartAt.ToString("O", CultureInfo.InvariantCulture));
        await _link.PublishJsonAsync("v1/state/license", License);
        await _link.PublishJsonAsync("v1/state/hardware", Hardware);

        _healthLoop = RunHealthLoopAsync();
    }

    private async Task OnDmxSetAsync(MqttApplicationMessage message)
    {
        if (!int.TryParse(message.ConvertPayloadToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var dmx))
        {
            await _history.WarningAsync("Player", $"Player state \"{message.ConvertPayloadToString()}\" is not a state");
            return;
        }
        DmxState = dmx;
        await PublishStateAsync("dmx", DmxState.ToString(CultureInfo.InvariantCulture));
        await _history.InfoAsync("Player", $"Player state set to {DmxState}");
    }

    private async Task OnSchedulerSetAsync(MqttApplicationMessage message)
    {
        SchedulerOn = message.ConvertPayloadToString() == "1";
        await PublishStateAsync("scheduler", SchedulerOn ? "1" : "0");
        await _history.InfoAsync("Scheduler", SchedulerOn ? "Scheduler switched on" : "Scheduler switched off");
    }

    private async Task OnServiceNameSetAsync(MqttApplicationMessage message)
    {
        var payload = message.ConvertPayloadToString();
        if (string.IsNullOrEmpty(payload))
            return;
        ServiceName = payload;
        await PublishStateAsync("servicename", ServiceName);
        await _history.InfoAsync("Service", $"Service renamed to \"{ServiceName}\"");
    }

    private async Task RunHealthLoopAsync()
    {
        using var timer = new PeriodicTimer(_options.HealthInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(_link.Stopping))
                await PublishHealthAsync();
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"ControlXController: health loop stopped: {ex.Message}");
        }
    }

    private Task PublishHealthAsync() =>
        PublishStateAsync("health", DateTimeOffset.Now.ToString("O", CultureInfo.InvariantCulture));

    /// <summary>Publishes talneto/cx/&lt;id&gt;/v1/state/&lt;name&gt; retained.</summary>
    private Task PublishStateAsync(string name, string payload) => _link.PublishAsync($"v1/state/{name}", payload);

    public async ValueTask DisposeAsync() => await _healthLoop;
}
