/*
 * Receives history messages for one service from two MQTT topics. Start subscribes to both, and
 * Stop unsubscribes them using the ids Start saved. A full history arrives compressed, is unpacked
 * by ZipHelper.Unzip and replaces HistoryMessages before HistoryMessageReceived fires. A single
 * latest entry arrives as plain JSON and is only passed to HistoryLastMessageReceived, not added
 * to the list. Payloads that fail to deserialize are dropped silently.
 */
using System.Buffers;
using System.Text.Json;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service.Utils;
using MQTTnet;
using MQTTnet.Protocol;

namespace Talneto.ControlX.UIClient.Service.Subservices;

/// <summary>
/// Serviço responsável pela comunicação com o serviço de histórico do ControlX.
/// Deve ser singleton
/// </summary>
public class HistoryService
{
    public event EventHandler<List<HistoryMessageDto>>? HistoryMessageReceived;
    public event EventHandler<HistoryMessageDto>? HistoryLastMessageReceived;

    public List<HistoryMessageDto> HistoryMessages { get; private set; } = [];
    private const string BASE_TOPIC = "talneto/cx";
    /// <summary>
    /// This topic has no wildcard, so its subscription does not also receive the history/last
    /// topic.
    /// </summary>
    private const string HISTORY_MESSAGE_TOPIC_PATTERN = "{0}/{1}/ccx/history";
    private const string HISTORY_LAST_MESSAGE_TOPIC_PATTERN = "{0}/{1}/ccx/history/last";
    private uint _historyMessageId;
    private uint _lastHistoryMessageId;

    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private readonly MqttMessageDispatcher _messageDispatcher;

    private string _historyMessageTopic = string.Empty;
    private string _lastMessageTopic = string.Empty;

    public HistoryService(MqttMessageDispatcher messageDispatcher, JsonSerializerOptions jsonSerializerOptions)
    {
        _messageDispatcher = messageDispatcher;
        _jsonSerializerOptions = jsonSerializerOptions;
    }

    public async Task Start(string serviceId)
    {
        _historyMessageTopic = string.Format(HISTORY_MESSAGE_TOPIC_PATTERN, BASE_TOPIC, serviceId);
        _lastMessageTopic = string.Format(HISTORY_LAST_MESSAGE_TOPIC_PATTERN, BASE_TOPIC, serviceId);

        _historyMessageId = await _messageDispatcher.Subscribe(_historyMessageTopic, HistoryHandler);
        _lastHistoryMessageId = await _messageDispatcher.Subscribe(_lastMessageTopic, LastMessageHandler);
    }

    public async Task Stop()
    {
        await _messageDispatcher.Unsubscribe(_historyMessageId);
        await _messageDispatcher.Unsubscribe(_lastHistoryMessageId);
    }

    private Task LastMessageHandler(MqttApplicationMessage args, uint id)
    {
        var payload = args.ConvertPayloadToString();
        try
        {
            // A null payload makes Deserialize throw, and the empty catch absorbs that as well as
            // malformed JSON.
            var dto = JsonSerializer.Deserialize<HistoryMessageDto>(payload, _jsonSerializerOptions);
            if (dto != null)
            {
                HistoryLastMessageReceived?.Invoke(this, dto);
            }
        }
        catch { }
        return Task.CompletedTask;
    }

    private Task HistoryHandler(MqttApplicationMessage args, uint id)
    {
        ReadOnlySequence<byte> payload = args.Payload;

        // ToArray copies the possibly segmented payload into one buffer for the unzip step.
        string unzipped = ZipHelper.Unzip(payload.ToArray());

        // An empty result leaves the previous HistoryMessages in place.
        if (string.IsNullOrEmpty(unzipped))
        {
            return Task.CompletedTask;
        }

        try
        {
            List<HistoryMessageDto>? dtoList = JsonSerializer.Deserialize<List<HistoryMessageDto>>(unzipped, _jsonSerializerOptions);

            if (dtoList != null)
            {
                // The whole list is replaced rather than appended to, and the event receives that
                // same list instance.
                HistoryMessages = dtoList.ToList();
                HistoryMessageReceived?.Invoke(this, HistoryMessages);
            }
        }
        catch { }

        return Task.CompletedTask;
    }
}
