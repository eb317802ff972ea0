/*
 * Sends job-action test requests for one service over MQTT. Start only stores the service id that
 * TestActions puts into the topic, and Stop has nothing to release because no subscription is
 * made.
 */
using System.Text.Json;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data.SchedulerDto;
using Microsoft.Extensions.Logging;
using MQTTnet.Protocol;

namespace Talneto.ControlX.UIClient.Service.Subservices;

/// <summary>
/// Serviço responsável pela comunicação com o serviço de jobs do ControlX.
/// Deve ser singleton
/// </summary>
public class CommandProxyService
{
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly ILogger<ControlXService> _logger;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private const string BASE_TOPIC = "talneto/cx";
    private const string JOB_TEST_TOPIC_PATTERN = "{0}/{1}/v1/command/testjobactions";

    private string _serviceId = string.Empty;

    public CommandProxyService(MqttMessageDispatcher mqttMessageDispatcher, JsonSerializerOptions jsonSerializerOptions, ILogger<ControlXService> logger)
    {
        _messageDispatcher = mqttMessageDispatcher;
        _jsonSerializerOptions = jsonSerializerOptions;
        _logger = logger;
    }

    public async Task Start(string serviceId)
    {
        _serviceId = serviceId;
    }

    public Task Stop()
    {
        return Task.CompletedTask;
    }

    public async Task TestActions(List<JobActionDto> actions)
    {
        // With service id "svc", the list is published as a JSON array on
        // talneto/cx/svc/v1/command/testjobactions; an empty list goes out as "[]".
        var topic = string.Format(JOB_TEST_TOPIC_PATTERN, BASE_TOPIC, _serviceId);
        var payload = JsonSerializer.Serialize(actions, _jsonSerializerOptions);

        await _messageDispatcher.PublishStringAsync(topic, payload);
    }
}
