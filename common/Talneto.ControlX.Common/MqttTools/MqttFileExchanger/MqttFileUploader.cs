using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// Sends one file in parts under a root topic R; MqttFileDownloader receives it. The framing,
/// the same in both directions (client to controller and controller to client):
///   R/start      sender -> receiver, JSON {"FileName":"x.cxp","Operation":"create","TotalParts":3,"Size":2500000}
///                (FileName without folders; TotalParts is at least 1, an empty file is one empty part)
///   R/part/&lt;n&gt;   sender -> receiver, n = 1..TotalParts, payload = the raw bytes of part n (PartSize bytes,
///                the last part the rest)
///   R/ack/&lt;n&gt;    receiver -> sender, empty payload: n = 0 acknowledges R/start, n &gt; 0 acknowledges part n
///   R/cancel     sender -> receiver, empty payload: the sender gave up; the receiver drops the partial file
/// All messages QoS 1, not retained. The sender publishes the next message only after the
/// acknowledgement of the previous one, waiting up to Timeout for each; the file is complete when
/// the receiver has got part TotalParts.
/// </summary>
public class MqttFileUploader
{
    private readonly IMqttClient _mqttClient;
    private readonly string _rootTopic;
    private readonly int _partSize;
    private readonly TimeSpan _timeout;

    private readonly object _ackLock = new();
    private int _expectedAck = -1;
    private TaskCompletionSource? _ack;

    public MqttFileUploader(IMqttClient mqttClient, string rootTopic, int partSize, TimeSpan timeout)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        _rootTopic = rootTopic;
        _partSize = partSize;
        _timeout = timeout;
    }

    /// <summary>
    /// Raised after each part is acknowledged: CurrentPart 1..TotalPart.
    /// </summary>
    public event EventHandler<MqttUploadFileProgressEventArgs>? UploadFileProgress;

    /// <summary>
    /// Raised once after the last part is acknowledged.
    /// </summary>
    public event EventHandler? UploadFileCompleted;

    /// <summary>
    /// Sends the file; true when every part was acknowledged, false on a missing acknowledgement
    /// (timeout) or when cancellationToken is cancelled (the receiver is then sent R/cancel).
    /// </summary>
    public async Task<bool> UploadFile(string filename, string operation, CancellationToken cancellationToken)
    {
        await using FileStream file = File.OpenRead(filename);
        long size = file.Length;
        int totalParts = Math.Max(1, (int)((size + _partSize - 1) / _partSize));
        var start = new MqttFileStartInfo
        {
            FileName = Path.GetFileName(filename),
            Operation = operation,
            TotalParts = totalParts,
            Size = size
        };

        bool done = false;
        _mqttClient.ApplicationMessageReceivedAsync += OnMessageReceivedAsync;
        try
        {
            await _mqttClient.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
                .WithTopicFilter($"{_rootTopic}/ack/+", MqttQualityOfServiceLevel.AtLeastOnce)
                .Build(), cancellationToken).ConfigureAwait(false);

            byte[] header = JsonSerializer.SerializeToUtf8Bytes(start, MqttFileExchangerSerializationContext.Default.MqttFileStartInfo);
            if (!await SendAndWaitAck(0, $"{_rootTopic}/start", header, cancellationToken).ConfigureAwait(false))
            {
                return false;
            }

            byte[] buffer = new byte[_partSize];
            for (int part = 1; part <= totalParts; part++)
            {
                int read = await file.ReadAtLeastAsync(buffer, _partSize, false, cancellationToken).ConfigureAwait(false);
                if (!await SendAndWaitAck(part, $"{_rootTopic}/part/{part}", buffer.AsMemory(0, read).ToArray(), cancellationToken).ConfigureAwait(false))
                {
                    return false;
                }

                UploadFileProgress?.Invoke(this, new MqttUploadFileProgressEventArgs(part, totalParts));
            }

            done = true;
            UploadFileCompleted?.Invoke(this, EventArgs.Empty);
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }
        finally
        {
            _mqttClient.ApplicationMessageReceivedAsync -= OnMessageReceivedAsync;
            if (_mqttClient.IsConnected)
            {
                if (!done)
                {
                    await _mqttClient.PublishAsync(new MqttApplicationMessageBuilder()
                        .WithTopic($"{_rootTopic}/cancel")
                        .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
                        .Build(), CancellationToken.None).ConfigureAwait(false);
                }

                await _mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder()
                    .WithTopicFilter($"{_rootTopic}/ack/+")
                    .Build(), CancellationToken.None).ConfigureAwait(false);
            }
        }
    }

    private async Task<bool> SendAndWaitAck(int number, string topic, byte[] payload, CancellationToken cancellationToken)
    {
        var ack = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        lock (_ackLock)
        {
            _expectedAck = number;
            _ack = ack;
        }

        await _mqttClient.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(topic)
            .WithPayload(payload)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .Build(), cancellationToken).ConfigureAwait(false);

        try
        {
            await ack.Task.WaitAsync(_timeout, cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (TimeoutException)
        {
            return false;
        }
    }

    private Task OnMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
    {
        string topic = eventArgs.ApplicationMessage.Topic;
        string prefix = _rootTopic + "/ack/";
        if (topic.StartsWith(prefix, StringComparison.Ordinal) && int.TryParse(topic.AsSpan(prefix.Length), out int number))
        {
            lock (_ackLock)
            {
                if (number == _expectedAck)
                {
                    _ack?.TrySetResult();
                }
            }
        }

        return Task.CompletedTask;
    }
}
