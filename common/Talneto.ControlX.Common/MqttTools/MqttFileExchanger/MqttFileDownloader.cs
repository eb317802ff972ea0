/*
 * Receives one file sent in numbered parts over MQTT and writes it into a folder. Listen hooks the
 * client's message event and subscribes to the start, part and cancel topics. The start message
 * opens the file and a one-shot part timer, and each in-order part is appended and acknowledged.
 * The last part, a cancel, a timeout or StopListen all end the transfer through Finish, whose
 * teardown runs at most once per Listen. State shared by the message handler and the timer
 * callback is guarded by _sync.
 */
using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// Receives one file sent by MqttFileUploader under a root topic (framing: see MqttFileUploader)
/// into a folder, acknowledging R/start and every part. It receives one file per Listen: after
/// the file is complete, cancelled or timed out, it stops listening by itself.
/// </summary>
public class MqttFileDownloader
{
    private readonly IMqttClient _mqttClient;
    private readonly string _rootTopic;
    private readonly string _folder;
    private readonly TimeSpan _timeout;

    /// <summary>
    /// Guards the listening flag, the stream, the counters and the timer, since the message handler
    /// and the timer callback can run at the same time.
    /// </summary>
    private readonly object _sync = new();
    private bool _listening;
    private FileStream? _file;
    private string? _filePath;
    private string _operation = string.Empty;
    private int _totalParts;
    /// <summary>
    /// Number of the part expected next, 1 right after start; lower numbers are repeats, higher
    /// ones are ignored.
    /// </summary>
    private int _nextPart;
    private Timer? _partTimer;

    public MqttFileDownloader(IMqttClient mqttClient, string rootTopic, string folder, TimeSpan timeout)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        _rootTopic = rootTopic;
        _folder = folder;
        _timeout = timeout;
    }

    public event EventHandler<MqttDownloadStartedArgs>? DownloadStarted;

    /// <summary>
    /// Raised with the reason when the sender cancels or no part comes within the timeout; the
    /// partial file is deleted.
    /// </summary>
    public event EventHandler<string>? DownloadCancelled;

    public event EventHandler<MqttUploadFileProgressEventArgs>? DownloadProgress;

    public event EventHandler<MqttDownloadCompletedArgs>? DownloadCompleted;

    /// <summary>
    /// Subscribes R/start, R/part/+ and R/cancel. Returns once the broker has the subscription.
    /// </summary>
    public async Task Listen()
    {
        // Set before subscribing so that a start arriving as soon as the broker holds the
        // subscription is accepted.
        lock (_sync)
        {
            _listening = true;
        }

        _mqttClient.ApplicationMessageReceivedAsync += OnMessageReceivedAsync;
        await _mqttClient.SubscribeAsync(new MqttClientSubscribeOptionsBuilder()
            .WithTopicFilter($"{_rootTopic}/start", MqttQualityOfServiceLevel.AtLeastOnce)
            .WithTopicFilter($"{_rootTopic}/part/+", MqttQualityOfServiceLevel.AtLeastOnce)
            .WithTopicFilter($"{_rootTopic}/cancel", MqttQualityOfServiceLevel.AtLeastOnce)
            .Build()).ConfigureAwait(false);
    }

    /// <summary>
    /// Stops listening and deletes a partially received file. Raises no event.
    /// </summary>
    public void StopListen()
    {
        Finish(true);
    }

    private async Task OnMessageReceivedAsync(MqttApplicationMessageReceivedEventArgs eventArgs)
    {
        MqttApplicationMessage message = eventArgs.ApplicationMessage;
        // The client may carry other subscriptions, so messages outside the root topic are skipped
        // here.
        if (!message.Topic.StartsWith(_rootTopic + "/", StringComparison.Ordinal))
        {
            return;
        }

        string subTopic = message.Topic[(_rootTopic.Length + 1)..];
        if (subTopic == "start")
        {
            MqttFileStartInfo? start = JsonSerializer.Deserialize(message.ConvertPayloadToString(), MqttFileExchangerSerializationContext.Default.MqttFileStartInfo);
            lock (_sync)
            {
                // A second start during a transfer, a start after listening ended, or a payload
                // that deserializes to null is dropped without an acknowledgement, so the sender's
                // wait for ack 0 times out.
                if (!_listening || _file != null || start == null)
                {
                    return;
                }

                Directory.CreateDirectory(_folder);
                // Path.GetFileName keeps only the last segment of the sender's name, so the file
                // is created directly in _folder; File.Create replaces an existing file of that
                // name.
                _filePath = Path.Combine(_folder, Path.GetFileName(start.FileName));
                _file = File.Create(_filePath);
                _operation = start.Operation;
                _totalParts = start.TotalParts;
                _nextPart = 1;
                // One-shot timer: it fires once after _timeout unless a fresh part pushes it back.
                _partTimer = new Timer(_ => OnPartTimeout(), null, _timeout, Timeout.InfiniteTimeSpan);
            }

            DownloadStarted?.Invoke(this, new MqttDownloadStartedArgs());
            // The sender publishes part 1 only after this ack 0 arrives.
            await PublishAck(0).ConfigureAwait(false);
        }
        else if (subTopic.StartsWith("part/", StringComparison.Ordinal) && int.TryParse(subTopic.AsSpan(5), out int part))
        {
            bool fresh;
            lock (_sync)
            {
                // A part ahead of _nextPart is neither written nor acknowledged.
                if (!_listening || _file == null || part > _nextPart)
                {
                    return;
                }

                fresh = part == _nextPart;
                if (fresh)
                {
                    // Written inside the lock so that Finish cannot close the stream mid-write;
                    // the payload may come in several segments.
                    foreach (ReadOnlyMemory<byte> segment in message.Payload)
                    {
                        _file.Write(segment.Span);
                    }

                    _nextPart++;
                    // Each fresh part restarts the full timeout window.
                    _partTimer?.Change(_timeout, Timeout.InfiniteTimeSpan);
                }
            }

            // A repeated part (part < _nextPart) is only acknowledged again.
            await PublishAck(part).ConfigureAwait(false);
            if (fresh)
            {
                DownloadProgress?.Invoke(this, new MqttUploadFileProgressEventArgs(part, _totalParts));
                string path = _filePath!;
                // With TotalParts 3, part 3 arrives while _nextPart is 3, is written, _nextPart
                // becomes 4, ack 3 goes out, progress reports 3 of 3, and Finish(false) closes and
                // keeps the file; DownloadCompleted is raised only if this Finish call was the one
                // that stopped listening.
                if (part == _totalParts && Finish(false))
                {
                    DownloadCompleted?.Invoke(this, new MqttDownloadCompletedArgs(path, _operation));
                }
            }
        }
        else if (subTopic == "cancel")
        {
            Cancel("MqttFileDownloader: the sender cancelled the transfer.");
        }
    }

    /// <summary>
    /// Runs on a thread-pool thread from the timer callback.
    /// </summary>
    private void OnPartTimeout()
    {
        Cancel("MqttFileDownloader: timeout waiting for the next part.");
    }

    private void Cancel(string reason)
    {
        // A cancel or timeout before any start leaves the downloader listening.
        lock (_sync)
        {
            if (!_listening || _file == null)
            {
                return;
            }
        }

        // Finish returns false when completion or StopListen got there first, so DownloadCancelled
        // is not raised after them.
        if (Finish(true))
        {
            DownloadCancelled?.Invoke(this, reason);
        }
    }

    /// <summary>
    /// Stops listening once; deletePartial removes the file being written. Returns false when
    /// already stopped.
    /// </summary>
    private bool Finish(bool deletePartial)
    {
        lock (_sync)
        {
            if (!_listening)
            {
                return false;
            }

            _listening = false;
            _partTimer?.Dispose();
            _partTimer = null;
            // The stream is closed before the delete so the file is no longer held open.
            _file?.Dispose();
            _file = null;
            if (deletePartial && _filePath != null)
            {
                File.Delete(_filePath);
            }
        }

        // Done outside the lock; the unsubscribe task is discarded, so Finish returns without
        // waiting for the broker. Afterwards Listen can be called again for the next file.
        _mqttClient.ApplicationMessageReceivedAsync -= OnMessageReceivedAsync;
        if (_mqttClient.IsConnected)
        {
            _ = _mqttClient.UnsubscribeAsync(new MqttClientUnsubscribeOptionsBuilder()
                .WithTopicFilter($"{_rootTopic}/start")
                .WithTopicFilter($"{_rootTopic}/part/+")
                .WithTopicFilter($"{_rootTopic}/cancel")
                .Build());
        }

        return true;
    }

    private Task PublishAck(int number)
    {
        // Empty payload at QoS 1; number 0 acknowledges start, n acknowledges part n.
        return _mqttClient.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic($"{_rootTopic}/ack/{number}")
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .Build());
    }
}
