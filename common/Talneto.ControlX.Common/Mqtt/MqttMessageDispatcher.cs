using System.Collections.Concurrent;
using System.Diagnostics;
using MQTTnet;
using MQTTnet.Packets;
using MQTTnet.Protocol;
using Talneto.ControlX.Common.Mqtt.MqttFileExchanger;

namespace Talneto.ControlX.Common.Mqtt;

/// <summary>
/// Shares one IMqttClient between many topic handlers.
///
/// Subscriptions: Subscribe(filter, handler) subscribes the filter at the broker (QoS 1) and
/// returns a non-zero id. Each received message goes to every handler whose filter matches its
/// topic (MQTT wildcards "+" and "#"), one handler at a time, together with the handler's id.
/// A handler may Subscribe and Unsubscribe while it runs. An exception from a handler is written
/// to the console and the debug output and does not stop the other handlers or later messages.
/// Unsubscribe(id) drops the handler; the broker filter is unsubscribed only when no other id
/// uses the same filter. Unsubscribe(0) and unknown ids do nothing. After the client reconnects,
/// every filter in use is subscribed again.
///
/// Publishes: PublishStringAsync(topic, payload) sends UTF-8 text at QoS 1, not retained
/// (a null payload is sent empty).
///
/// Command RPC (ConnectRpc / ExecuteCommand), on the wire:
///   * ConnectRpc(commandTopic), e.g. commandTopic = "talneto/cx/&lt;svc&gt;/ccx", subscribes the
///     response topic &lt;commandTopic&gt;/rpc/response/&lt;clientGuid&gt; (one client guid per dispatcher).
///   * ExecuteCommand(new MqttRpcCommand(target, method, parameters)) publishes to
///     &lt;commandTopic&gt;/rpc/&lt;target&gt;/&lt;method&gt;, QoS 1, not retained, payload = parameters (UTF-8),
///     MQTT 5 ResponseTopic = the response topic above, CorrelationData = the 16 bytes of a new Guid.
///   * The responder publishes its reply to that ResponseTopic with the same CorrelationData,
///     payload = the response text (UTF-8), and a user property "reason" holding an
///     MqttRpcResponseReason name (Ok when the property is missing; an unknown name reads as Error).
///   * No reply within RpcTimeout gives Reason Timeout; a cancelled token throws
///     OperationCanceledException; ExecuteCommand before ConnectRpc gives Reason NoResponder.
///   e.g. GetAvailableIps: request topic talneto/cx/&lt;svc&gt;/ccx/rpc/testcommand/GetAvailableIps,
///   reply = JSON List&lt;LanInfoDto&gt;.
/// </summary>
public class MqttMessageDispatcher
{
    private const string RpcRequestTopicPattern = "{0}/rpc/{1}/{2}";
    private const string RpcResponseTopicPattern = "{0}/rpc/response/{1}";
    private const string RpcReasonPropertyName = "reason";

    private readonly IMqttClient _mqttClient;
    private readonly object _subscriptionsLock = new();
    private readonly Dictionary<uint, Subscription> _subscriptions = new();
    private readonly SemaphoreSlim _handlerGate = new(1, 1);
    private readonly ConcurrentDictionary<Guid, TaskCompletionSource<MqttRpcCommandResult>> _pendingCommands = new();
    private readonly string _clientGuid = Guid.NewGuid().ToString("N");
    private uint _lastId;
    private bool _isConnected;
    private volatile string? _rpcCommandTopic;
    private volatile string? _rpcResponseTopic;

    public MqttMessageDispatcher(IMqttClient mqttClient)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
    }

    /// <summary>
    /// How long ExecuteCommand waits for a reply.
    /// </summary>
    public TimeSpan RpcTimeout { get; set; } = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Starts routing received messages to the handlers.
    /// </summary>
    public Task Connect()
    {
        if (!_isConnected)
        {
            _mqttClient.ApplicationMessageReceivedAsync += OnApplicationMessageReceivedAsync;
            _mqttClient.ConnectedAsync += OnReconnectedAsync;
            _isConnected = true;
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stops routing received messages.
    /// </summary>
    public Task Disconnect()
    {
        if (_isConnected)
        {
            _mqttClient.ApplicationMessageReceivedAsync -= OnApplicationMessageReceivedAsync;
            _mqttClient.ConnectedAsync -= OnReconnectedAsync;
            _isConnected = false;
        }

        return Task.CompletedTask;
    }

    public async Task<uint> Subscribe(string topicFilter, Func<MqttApplicationMessage, uint, Task> handler)
    {
        ArgumentException.ThrowIfNullOrEmpty(topicFilter);
        ArgumentNullException.ThrowIfNull(handler);

        uint id;
        // The handler is registered before the broker subscription, so retained messages sent
        // right after the subscription already find it.
        lock (_subscriptionsLock)
        {
            id = ++_lastId;
            _subscriptions.Add(id, new Subscription(topicFilter, handler));
        }

        try
        {
            await SubscribeAtBroker(topicFilter).ConfigureAwait(false);
        }
        catch
        {
            lock (_subscriptionsLock)
            {
                _subscriptions.Remove(id);
            }

            throw;
        }

        return id;
    }

    public async Task Unsubscribe(uint id)
    {
        string topicFilter;
        bool filterStillUsed;
        lock (_subscriptionsLock)
        {
            if (!_subscriptions.Remove(id, out Subscription? subscription))
            {
                return;
            }

            topicFilter = subscription.TopicFilter;
            filterStillUsed = _subscriptions.Values.Any(s => s.TopicFilter == topicFilter);
        }

        // With clean start a disconnected client holds no broker subscription to drop.
        if (!filterStillUsed && _mqttClient.IsConnected)
        {
            await UnsubscribeAtBroker(topicFilter).ConfigureAwait(false);
        }
    }

    public Task PublishStringAsync(string topic, string? payload)
    {
        return PublishStringAsync(topic, payload, MqttQualityOfServiceLevel.AtLeastOnce, false);
    }

    public async Task PublishStringAsync(string topic, string? payload, MqttQualityOfServiceLevel qos, bool retain)
    {
        MqttApplicationMessage message = new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(payload ?? string.Empty)
            .WithQualityOfServiceLevel(qos)
            .WithRetainFlag(retain)
            .Build();
        await _mqttClient.PublishAsync(message, CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// Opens the command channel under commandTopic (see the class comment). A second call moves
    /// the channel to the new command topic.
    /// </summary>
    public async Task ConnectRpc(string commandTopic)
    {
        ArgumentException.ThrowIfNullOrEmpty(commandTopic);

        string responseTopic = string.Format(RpcResponseTopicPattern, commandTopic, _clientGuid);
        string? previousResponseTopic = _rpcResponseTopic;

        await SubscribeAtBroker(responseTopic).ConfigureAwait(false);
        _rpcResponseTopic = responseTopic;
        _rpcCommandTopic = commandTopic;

        if (previousResponseTopic != null && previousResponseTopic != responseTopic && _mqttClient.IsConnected)
        {
            await UnsubscribeAtBroker(previousResponseTopic).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends one command over the channel opened by ConnectRpc and waits for its reply (see the
    /// class comment).
    /// </summary>
    public async Task<MqttRpcCommandResult> ExecuteCommand(MqttRpcCommand command, CancellationToken ct)
    {
        ArgumentNullException.ThrowIfNull(command);
        ct.ThrowIfCancellationRequested();

        string? commandTopic = _rpcCommandTopic;
        string? responseTopic = _rpcResponseTopic;
        if (commandTopic == null || responseTopic == null)
        {
            return new MqttRpcCommandResult(MqttRpcResponseReason.NoResponder, null);
        }

        Guid correlation = Guid.NewGuid();
        var call = new TaskCompletionSource<MqttRpcCommandResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        _pendingCommands[correlation] = call;
        try
        {
            MqttApplicationMessage request = new MqttApplicationMessageBuilder()
                .WithTopic(string.Format(RpcRequestTopicPattern, commandTopic, command.Target, command.Method))
                .WithPayload(command.Parameters ?? string.Empty)
                .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                .WithResponseTopic(responseTopic)
                .WithCorrelationData(correlation.ToByteArray())
                .Build();
            try
            {
                await _mqttClient.PublishAsync(request, ct).ConfigureAwait(false);
            }
            catch (MQTTnet.Exceptions.MqttCommunicationTimedOutException) when (ct.IsCancellationRequested)
            {
                // MQTTnet reports a publish cancelled while it waits for PUBACK as a timeout.
                throw new OperationCanceledException(ct);
            }

            try
            {
                return await call.Task.WaitAsync(RpcTimeout, ct).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                return new MqttRpcCommandResult(MqttRpcResponseReason.Timeout, null);
            }
        }
        finally
        {
            _pendingCommands.TryRemove(correlation, out _);
        }
    }

    private async Task SubscribeAtBroker(string topicFilter)
    {
        await _mqttClient.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
            .WithTopicFilter(topicFilter, MqttQualityOfServiceLevel.AtLeastOnce)
            .Build(), CancellationToken.None).ConfigureAwait(false);
    }

    private async Task UnsubscribeAtBroker(string topicFilter)
    {
        await _mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder()
            .WithTopicFilter(topicFilter)
            .Build(), CancellationToken.None).ConfigureAwait(false);
    }

    /// <summary>
    /// The client connects with clean start, so after a reconnect the broker holds none of the
    /// subscriptions: every filter in use, and the command channel's response topic, is
    /// subscribed again.
    /// </summary>
    private async Task OnReconnectedAsync(MqttClientConnectedEventArgs args)
    {
        List<string> filters;
        lock (_subscriptionsLock)
        {
            filters = _subscriptions.Values.Select(s => s.TopicFilter).Distinct().ToList();
        }

        if (_rpcResponseTopic is { } responseTopic)
        {
            filters.Add(responseTopic);
        }

        foreach (string filter in filters)
        {
            await SubscribeAtBroker(filter).ConfigureAwait(false);
        }
    }

    private async Task OnApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
    {
        MqttApplicationMessage message = eventArgs.ApplicationMessage;

        // Replies are handled here, outside the handler gate, so a reply is never held up behind
        // a running handler.
        if (message.Topic == _rpcResponseTopic)
        {
            CompleteCommand(message);
            return;
        }

        List<KeyValuePair<uint, Subscription>> targets;
        lock (_subscriptionsLock)
        {
            targets = _subscriptions
                .Where(s => MqttTopicFilterComparer.Compare(message.Topic, s.Value.TopicFilter) == MqttTopicFilterCompareResult.IsMatch)
                .ToList();
        }

        if (targets.Count == 0)
        {
            return;
        }

        await _handlerGate.WaitAsync().ConfigureAwait(false);
        try
        {
            foreach ((uint id, Subscription subscription) in targets)
            {
                // An earlier handler for this message may have unsubscribed this one.
                lock (_subscriptionsLock)
                {
                    if (!_subscriptions.ContainsKey(id))
                    {
                        continue;
                    }
                }

                try
                {
                    await subscription.Handler(message, id).ConfigureAwait(false);
                }
                catch (Exception exception)
                {
                    string text = $"MqttMessageDispatcher: handler {id} for '{subscription.TopicFilter}' failed on '{message.Topic}': {exception}";
                    Console.WriteLine(text);
                    Debug.WriteLine(text);
                }
            }
        }
        finally
        {
            _handlerGate.Release();
        }
    }

    private void CompleteCommand(MqttApplicationMessage message)
    {
        if (message.CorrelationData is not { Length: 16 } correlationData
            || !_pendingCommands.TryRemove(new Guid(correlationData), out TaskCompletionSource<MqttRpcCommandResult>? call))
        {
            return;
        }

        MqttUserProperty? reasonProperty = message.UserProperties?.FirstOrDefault(p => p.Name == RpcReasonPropertyName);
        MqttRpcResponseReason reason = MqttRpcResponseReason.Ok;
        if (reasonProperty != null)
        {
            string reasonText = reasonProperty.ReadValueAsString();
            reason = Enum.TryParse(reasonText, out MqttRpcResponseReason parsed) && Enum.IsDefined(parsed)
                ? parsed
                : MqttRpcResponseReason.Error;
        }

        call.TrySetResult(new MqttRpcCommandResult(reason, message.ConvertPayloadToString()));
    }

    private sealed record Subscription(string TopicFilter, Func<MqttApplicationMessage, uint, Task> Handler);
}
