/*
 * Relays service-mode data over MQTT. After Start, each message on the service data topic is
 * decoded and raised through ServiceDataReceived, and SetServiceModeData publishes a universe list
 * with a data block to the set topic. Both topics are formed from Constants.MqttRootTopic and the
 * service id stored by Start.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;
using Talneto.ControlX.Common;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data.ServiceDto;
using Microsoft.Extensions.Logging;
using MQTTnet;

namespace Talneto.ControlX.UIClient.Service.Subservices;
public class ServiceModeService
{
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private readonly ILogger<ControlXService> _logger;

    // service/data
    private const string SERVICE_DATA_TOPIC_PATTERN = "{0}/{1}/ccx/service/data";
    private const string SERVICE_SET_DATA_TOPIC_PATTERN = "{0}/{1}/ccx/service/set";

    private string _serviceId = string.Empty;
    private string _serviceDataTopic = string.Empty;
    private uint _serviceDataTopicId;

    public event EventHandler<byte[]>? ServiceDataReceived;


    public ServiceModeService(MqttMessageDispatcher messageDispatcher, JsonSerializerOptions jsonSerializerOptions, ILogger<ControlXService> logger)
    {
        _messageDispatcher = messageDispatcher;
        _jsonSerializerOptions = jsonSerializerOptions;
        _logger = logger;
    }

    public async Task Start(string serviceId)
    {
        _serviceId = serviceId;

        _serviceDataTopic = string.Format(SERVICE_DATA_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);
        _serviceDataTopicId = await _messageDispatcher.Subscribe(_serviceDataTopic, ServiceDataReceivedHandler);
    }

    public async Task Stop()
    {
        await _messageDispatcher.Unsubscribe(_serviceDataTopicId);
    }

    private Task ServiceDataReceivedHandler(MQTTnet.MqttApplicationMessage arg, uint id)
    {
        // The payload is expected to be a JSON string, which System.Text.Json decodes from Base64
        // into a byte array. Nothing catches here, so malformed input throws out of the handler.
        var data = JsonSerializer.Deserialize<byte[]>(arg.ConvertPayloadToString(), _jsonSerializerOptions);
        if (data != null)
        {
            ServiceDataReceived?.Invoke(this, data);
        }

        return Task.CompletedTask;
    }

    public async Task SetServiceModeData(List<ushort> universes, byte[] data)
    {
        var dto = new ServiceModeDataDto()
        {
            UniversesList = universes,
            Data = data,
        };

        // System.Text.Json writes the byte array as a Base64 string and the universe ids as a JSON
        // array of numbers.
        var json = JsonSerializer.Serialize(dto, _jsonSerializerOptions);
        if (!string.IsNullOrEmpty(json))
        {
            // Built on each call from the stored id; before Start, _serviceId is empty and the
            // topic has an empty service segment.
            var topic = string.Format(SERVICE_SET_DATA_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);
            await _messageDispatcher.PublishStringAsync(topic, json);
        }
    }
}
