// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The simulated controller service: an MQTT client of the stand-in broker that publishes its state retained under
// talneto/cx/<id>/v1/state/* and applies the state setters (.../dmx/set, .../scheduler/set, .../servicename/set)
// by changing its in-memory state and re-publishing the read topic. It never talks to a device.
using System.Globalization;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;

namespace ControlXController;

public sealed class SimulatedController : IAsyncDisposable
{
    public const string RootTopic = "talneto/cx";

    private readonly IMqttClient _client;
    private readonly ControllerOptions _options;
    private readonly string _stateTopic;
    private readonly CancellationTokenSource _stop = new();
    private Task _healthLoop = Task.CompletedTask;

    private SimulatedController(IMqttClient client, ControllerOptions options)
    {
        _client = client;
        _options = options;
        _stateTopic = $"{RootTopic}/{options.ServiceId}/v1/state";
        ServiceName = options.ServiceName;
        ProjectName = options.ProjectName;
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

    public static async Task<SimulatedController> StartAsync(int brokerTcpPort, ControllerOptions options)
    {
        var client = new MqttClientFactory().CreateMqttClient();
        var controller = new SimulatedController(client, options);
        client.ApplicationMessageReceivedAsync += controller.OnMessageAsync;

        var connected = await client.ConnectAsync(new MqttClientOptionsBuilder()
            .WithTcpServer("127.0.0.1", brokerTcpPort)
            .WithCredentials(options.User, options.Password)
            .WithProtocolVersion(MqttProtocolVersion.V500)
            .WithClientId($"controlx-standin-{options.ServiceId}")
            .WithCleanStart()
            .Build());
        if (connected.ResultCode != MqttClientConnectResultCode.Success)
            throw new InvalidOperationException($"ControlXController: the simulated service could not log in ({connected.ResultCode}).");

        await client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
            .WithTopicFilter($"{controller._stateTopic}/dmx/set", MqttQualityOfServiceLevel.AtLeastOnce)
            .WithTopicFilter($"{controller._stateTopic}/scheduler/set", MqttQualityOfServiceLevel.AtLeastOnce)
            .WithTopicFilter($"{controller._stateTopic}/servicename/set", MqttQualityOfServiceLevel.AtLeastOnce)
            .Build());

        await controller.PublishHealthAsync();
        await controller.PublishStateAsync("version", controller.Version);
        await controller.PublishStateAsync("servicename", controller.ServiceName);
        await controller.PublishStateAsync("projectname", controller.ProjectName);
        await controller.PublishStateAsync("dmx", controller.DmxState.ToString(CultureInfo.InvariantCulture));
        await controller.PublishStateAsync("scheduler", controller.SchedulerOn ? "1" : "0");
        await controller.PublishStateAsync("busy", controller.Busy ? "1" : "0");
        await controller.PublishStateAsync("startat", controller.StartAt.ToString("O", CultureInfo.InvariantCulture));

        controller._healthLoop = controller.RunHealthLoopAsync();
        return controller;
    }

    private async Task OnMessageAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        var topic = e.ApplicationMessage.Topic;
        var payload = e.ApplicationMessage.ConvertPayloadToString();

        if (topic == $"{_stateTopic}/dmx/set")
        {
            if (!int.TryParse(payload, NumberStyles.Integer, CultureInfo.InvariantCulture, out var dmx))
                return;
            DmxState = dmx;
            await PublishStateAsync("dmx", DmxState.ToString(CultureInfo.InvariantCulture));
        }
        else if (topic == $"{_stateTopic}/scheduler/set")
        {
            SchedulerOn = payload == "1";
            await PublishStateAsync("scheduler", SchedulerOn ? "1" : "0");
        }
        else if (topic == $"{_stateTopic}/servicename/set")
        {
            if (string.IsNullOrEmpty(payload))
                return;
            ServiceName = payload;
            await PublishStateAsync("servicename", ServiceName);
        }
    }

    private async Task RunHealthLoopAsync()
    {
        using var timer = new PeriodicTimer(_options.HealthInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(_stop.Token))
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
    private Task PublishStateAsync(string name, string payload) =>
        _client.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic($"{_stateTopic}/{name}")
            .WithPayload(payload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag()
            .Build(), _stop.Token);

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        await _healthLoop;
        if (_client.IsConnected)
            await _client.DisconnectAsync();
        _client.Dispose();
        _stop.Dispose();
    }
}
