// Stands in for MQTTnet.Extensions.Rpc (package not served here): request/response over one IMqttClient.
using System.Buffers;
using System.Collections.Concurrent;
using MQTTnet.Exceptions;
using MQTTnet.Protocol;

namespace MQTTnet.Extensions.Rpc;

/// <summary>
/// One call: subscribe the response topic, publish the request with the MQTT 5 ResponseTopic set
/// to it, wait for the first message on exactly that topic, unsubscribe. The client listens on
/// the IMqttClient's ApplicationMessageReceivedAsync from construction until Dispose.
/// </summary>
public sealed class MqttRpcClient : IMqttRpcClient
{
    private readonly IMqttClient _mqttClient;
    private readonly MqttRpcClientOptions _options;
    private readonly ConcurrentDictionary<string, TaskCompletionSource<byte[]>> _waitingCalls = new();

    public MqttRpcClient(IMqttClient mqttClient, MqttRpcClientOptions options)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        _options = options ?? throw new ArgumentNullException(nameof(options));
        _mqttClient.ApplicationMessageReceivedAsync += HandleApplicationMessageReceivedAsync;
    }

    public async Task<byte[]> ExecuteAsync(TimeSpan timeout, string methodName, byte[] payload, MqttQualityOfServiceLevel qualityOfServiceLevel, CancellationToken cancellationToken = default)
    {
        IMqttRpcClientTopicGenerationStrategy strategy = _options.TopicGenerationStrategy
            ?? throw new InvalidOperationException("No topic generation strategy is set.");
        MqttRpcTopicPair topics = strategy.CreateRpcTopics(new TopicGenerationContext(_mqttClient, _options, methodName, qualityOfServiceLevel));

        var call = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
        if (!_waitingCalls.TryAdd(topics.ResponseTopic, call))
        {
            throw new InvalidOperationException($"A call is already waiting on '{topics.ResponseTopic}'.");
        }

        try
        {
            await _mqttClient.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter(topics.ResponseTopic, qualityOfServiceLevel)
                .Build(), cancellationToken).ConfigureAwait(false);

            MqttApplicationMessage request = new MqttApplicationMessageBuilder()
                .WithTopic(topics.RequestTopic)
                .WithPayload(payload)
                .WithQualityOfServiceLevel(qualityOfServiceLevel)
                .WithResponseTopic(topics.ResponseTopic)
                .Build();
            await _mqttClient.PublishAsync(request, cancellationToken).ConfigureAwait(false);

            try
            {
                return await call.Task.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
            }
            catch (TimeoutException exception)
            {
                throw new MqttCommunicationTimedOutException(exception);
            }
        }
        finally
        {
            _waitingCalls.TryRemove(topics.ResponseTopic, out _);
            if (_mqttClient.IsConnected)
            {
                await _mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder()
                    .WithTopicFilter(topics.ResponseTopic)
                    .Build(), CancellationToken.None).ConfigureAwait(false);
            }
        }
    }

    private Task HandleApplicationMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
    {
        // Only a message on exactly a waiting response topic completes a call; the first one wins.
        if (_waitingCalls.TryRemove(eventArgs.ApplicationMessage.Topic, out TaskCompletionSource<byte[]>? call))
        {
            call.TrySetResult(eventArgs.ApplicationMessage.Payload.ToArray());
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Dispose here only detaches the message handler, so a call that is still waiting runs on
    /// until its timeout or token ends it; the library's client also cancels every waiting call and
    /// clears the list.
    /// </summary>
    public void Dispose()
    {
        _mqttClient.ApplicationMessageReceivedAsync -= HandleApplicationMessageReceivedAsync;
    }
}
