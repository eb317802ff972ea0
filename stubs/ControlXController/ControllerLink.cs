// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The simulated service's one MQTT connection to the stand-in broker, shared by every area of the simulation
// (state, history, project, groups, devices, scheduler, settings, service mode, ...). Topics passed here are
// relative to talneto/cx/<id>/. Each area subscribes its command topics with a handler; a received message goes
// to every handler whose filter matches. JSON goes through the client's own options
// (new JsonSerializerOptions { TypeInfoResolver = ControlXDTOSerizationContext.Default }), so names and formats
// match what the client reads. State is published retained; an empty retained message deletes it.
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using Talneto.ControlX.Data;

namespace ControlXController;

public sealed class ControllerLink : IAsyncDisposable
{
    public const string RootTopic = "talneto/cx";

    private readonly List<(string Filter, Func<MqttApplicationMessage, Task> Handler)> _handlers = [];
    private readonly CancellationTokenSource _stop = new();

    private ControllerLink(IMqttClient client, ControllerOptions options)
    {
        Client = client;
        Options = options;
        ServiceTopic = $"{RootTopic}/{options.ServiceId}";
    }

    public IMqttClient Client { get; }
    public ControllerOptions Options { get; }

    /// <summary>talneto/cx/&lt;id&gt;</summary>
    public string ServiceTopic { get; }

    /// <summary>Cancelled when the simulation stops; loops end on it.</summary>
    public CancellationToken Stopping => _stop.Token;

    /// <summary>The client's DTO options: PascalCase names, enums as numbers, byte[] as base64.</summary>
    public JsonSerializerOptions Json { get; } = new() { TypeInfoResolver = ControlXDTOSerizationContext.Default };

    public static async Task<ControllerLink> ConnectAsync(int brokerTcpPort, ControllerOptions options)
    {
        var client = new MqttClientFactory().CreateMqttClient();
        var link = new ControllerLink(client, options);
        client.ApplicationMessageReceivedAsync += link.OnMessageAsync;

        var connected = await client.ConnectAsync(new MqttClientOptionsBuilder()
            .WithTcpServer("127.0.0.1", brokerTcpPort)
            .WithCredentials(options.User, options.Password)
            .WithProtocolVersion(MqttProtocolVersion.V500)
            .WithClientId($"controlx-standin-{options.ServiceId}")
            .WithCleanStart()
            .Build());
        if (connected.ResultCode != MqttClientConnectResultCode.Success)
            throw new InvalidOperationException($"ControlXController: the simulated service could not log in ({connected.ResultCode}).");
        return link;
    }

    public string Topic(string relative) => $"{ServiceTopic}/{relative}";

    /// <summary>Subscribes talneto/cx/&lt;id&gt;/&lt;relativeFilter&gt; (wildcards allowed) and routes matching messages to handler.</summary>
    public async Task SubscribeAsync(string relativeFilter, Func<MqttApplicationMessage, Task> handler)
    {
        var filter = Topic(relativeFilter);
        lock (_handlers)
            _handlers.Add((filter, handler));
        await Client.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
            .WithTopicFilter(filter, MqttQualityOfServiceLevel.AtLeastOnce)
            .Build(), Stopping);
    }

    /// <summary>UTF-8 text, retained unless told otherwise.</summary>
    public Task PublishAsync(string relative, string payload, bool retain = true) =>
        PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(Topic(relative))
            .WithPayload(payload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag(retain)
            .Build());

    /// <summary>Raw bytes, not retained (live data).</summary>
    public Task PublishBytesAsync(string relative, byte[] payload) =>
        PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(Topic(relative))
            .WithPayload(payload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtMostOnce)
            .Build());

    public Task PublishJsonAsync<T>(string relative, T value, bool retain = true) =>
        PublishAsync(relative, JsonSerializer.Serialize(value, Json), retain);

    /// <summary>gzip of the UTF-8 text with MQTT 5 ContentType "zip", retained.</summary>
    public Task PublishZipAsync(string relative, string text) =>
        PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(Topic(relative))
            .WithPayload(Zip(text))
            .WithContentType("zip")
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .WithRetainFlag()
            .Build());

    /// <summary>An empty retained message: the client reads it as "deleted" and the broker drops the retained state.</summary>
    public Task ClearAsync(string relative) => PublishAsync(relative, string.Empty);

    public Task PublishAsync(MqttApplicationMessage message) => Client.PublishAsync(message, Stopping);

    public T? ReadJson<T>(MqttApplicationMessage message) =>
        JsonSerializer.Deserialize<T>(message.ConvertPayloadToString() ?? string.Empty, Json);

    public static byte[] Zip(string text)
    {
        using var output = new MemoryStream();
        using (var gzip = new GZipStream(output, CompressionMode.Compress))
            gzip.Write(Encoding.UTF8.GetBytes(text));
        return output.ToArray();
    }

    private async Task OnMessageAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        var message = e.ApplicationMessage;
        List<Func<MqttApplicationMessage, Task>> targets;
        lock (_handlers)
            targets = _handlers
                .Where(h => MqttTopicFilterComparer.Compare(message.Topic, h.Filter) == MqttTopicFilterCompareResult.IsMatch)
                .Select(h => h.Handler)
                .ToList();

        foreach (var handler in targets)
        {
            try
            {
                await handler(message);
            }
            catch (Exception ex)
            {
                if (!Stopping.IsCancellationRequested)
                    Console.Error.WriteLine($"ControlXController: {message.Topic}: {ex.Message}");
            }
        }
    }

    /// <summary>Cancels <see cref="Stopping"/>, so the areas' loops end before the connection closes.</summary>
    public void Stop() => _stop.Cancel();

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        if (Client.IsConnected)
            await Client.DisconnectAsync();
        Client.Dispose();
        _stop.Dispose();
    }
}
