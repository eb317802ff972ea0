/*
 * Mirrors scheduler jobs and the current and history time-trigger lists from MQTT into memory,
 * raising events as they change, and publishes job add, edit, delete and reorder requests. Start
 * stores the service id and subscribes three handlers. The publish methods format their topics
 * from that stored id on each call, so calling them before Start yields topics with an empty
 * service segment. Jobs arrive one per numbered topic and are tracked individually, while each
 * trigger message replaces its whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Talneto.ControlX.Common;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Service.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Talneto.ControlX.UIClient.Service.Subservices;
public class SchedulerService
{
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly ILogger<ControlXService> _logger;
    private readonly JsonSerializerOptions _jsonSerializerOptions;

    // jobs/+
    private const string JOBS_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/jobs/+";
    /// <summary>
    /// Subscribed with the + wildcard, which also matches the sibling add, delete, edit and reorder
    /// topics; JobsHandler ignores those because their last segment is not numeric.
    /// </summary>
    private string _jobsTopic = string.Empty;
    private uint _jobsTopicId;
    /// <summary>
    /// Keyed by the job id parsed from the topic's last segment.
    /// </summary>
    private readonly Dictionary<int, JobDto> _jobs = [];
    public event EventHandler<CollectionChangedEventArgs<JobDto>>? JobsChanged;

    //triggers
    private const string CURRENT_TRIGGERS_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/triggers";
    private string _currentTriggersTopic = string.Empty;
    private uint _currentTriggersTopicId;
    private List<TimeTriggerDto> _currentTriggers = new List<TimeTriggerDto>();

    private const string HISTORY_TRIGGERS_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/history";
    private string _historyTriggersTopic = string.Empty;
    private uint _historyTriggersTopicId;
    private List<TimeTriggerDto> _historyTriggers = new List<TimeTriggerDto>();

    /// <summary>
    /// Returns a read-only wrapper over a fresh copy, so later changes to _jobs do not show in a
    /// list already returned.
    /// </summary>
    public IReadOnlyList<JobDto> Jobs => _jobs.Values.ToList().AsReadOnly();
    /// <summary>
    /// Returns the live list. A new message swaps in a different list instance rather than changing
    /// this one, so a held reference keeps the old contents.
    /// </summary>
    public List<TimeTriggerDto> CurrentTriggers => _currentTriggers;
    public List<TimeTriggerDto> HistoryTriggers => _historyTriggers;

    public event EventHandler<List<TimeTriggerDto>>? CurrentTriggersChanged;
    public event EventHandler<List<TimeTriggerDto>>? HistoryTriggersChanged;

    //Publish
    private const string SCHEDULER_REORDER_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/jobs/reorder";

    //Reactions
    private const string JOB_ADD_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/jobs/add";
    private const string JOB_DELETE_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/jobs/delete";
    private const string JOB_EDIT_TOPIC_PATTERN = "{0}/{1}/ccx/scheduler/jobs/edit";


    private const string JOB_TEST_TOPIC_PATTERN = "{0}/{1}/v1/command/testjobactions";

    private string _serviceId = string.Empty;

    public SchedulerService(MqttMessageDispatcher mqttMessageDispatcher, JsonSerializerOptions jsonSerializerOptions, ILogger<ControlXService> logger)
    {
        _messageDispatcher = mqttMessageDispatcher;
        _jsonSerializerOptions = jsonSerializerOptions;
        _logger = logger;
    }

    public async Task Start(string serviceId)
    {
        _serviceId = serviceId;

        _jobsTopic = string.Format(JOBS_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);
        _currentTriggersTopic = string.Format(CURRENT_TRIGGERS_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);
        _historyTriggersTopic = string.Format(HISTORY_TRIGGERS_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);

        _jobsTopicId = await _messageDispatcher.Subscribe(_jobsTopic, JobsHandler).ConfigureAwait(false);
        _currentTriggersTopicId = await _messageDispatcher.Subscribe(_currentTriggersTopic, CurrentTriggersHandler).ConfigureAwait(false);
        _historyTriggersTopicId = await _messageDispatcher.Subscribe(_historyTriggersTopic, HistoryTriggersHandler).ConfigureAwait(false);
    }


    public async Task Stop()
    {
        await _messageDispatcher.Unsubscribe(_jobsTopicId);
        await _messageDispatcher.Unsubscribe(_currentTriggersTopicId);
        await _messageDispatcher.Unsubscribe(_historyTriggersTopicId);
    }

    public async Task AddOrUpdateJob(JobDto jobDto)
    {
        // A JobId of 0 marks a new job and selects the add topic; any other id selects the edit
        // topic. The whole job is sent as JSON.
        var topic = string.Format(jobDto.JobId == 0 ? JOB_ADD_TOPIC_PATTERN : JOB_EDIT_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId, jobDto.JobId);
        var json = JsonSerializer.Serialize(jobDto, _jsonSerializerOptions);
        await _messageDispatcher.PublishStringAsync(topic, json).ConfigureAwait(false);
    }


    public async Task RemoveJobs(IEnumerable<int> ids)
    {
        var topic = string.Format(JOB_DELETE_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);

        // Sent as one JSON array; for example, ids 3 and 7 become [3,7]. RemoveJob wraps a single
        // id the same way.
        var json = JsonSerializer.Serialize(ids.ToList(), _jsonSerializerOptions);
        await _messageDispatcher.PublishStringAsync(topic, json).ConfigureAwait(false);
    }

    public async Task RemoveJob(JobDto jobDto)
    {
        await RemoveJobs([jobDto.JobId]);
    }


    public async Task SetJobOrder(int id, int newOrder)
    {
        var topic = string.Format(SCHEDULER_REORDER_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId);

        // The job id travels as text in Name, so moving job 4 to position 2 sends Name "4" with
        // Order 2.
        var dto = new Talneto.ControlX.Common.SchedulerDto.ShedulerJobReorderDto()
        {
            Name = id.ToString(),
            Order = newOrder,
        };
        var json = JsonSerializer.Serialize(dto, _jsonSerializerOptions);
        await _messageDispatcher.PublishStringAsync(topic, json);
    }



    private Task CurrentTriggersHandler(MQTTnet.MqttApplicationMessage args, uint id)
    {
        try
        {
            var json = Utils.ZipHelper.ConvertPayloadFromZip(args);

            // Only null stops here. An empty string goes on to Deserialize, which throws, and the
            // catch below logs it.
            if (json == null)
            {
                return Task.CompletedTask;
            }

            var triggers = JsonSerializer.Deserialize<List<TimeTriggerDto>>(json, _jsonSerializerOptions);
            if (triggers != null)
            {
                // The list is replaced, not merged, and the event hands out the same instance the
                // property returns.
                _currentTriggers = triggers;
                CurrentTriggersChanged?.Invoke(this, _currentTriggers);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(SchedulerService)}.{nameof(CurrentTriggersHandler)}");
        }

        return Task.CompletedTask;
    }

    private Task HistoryTriggersHandler(MQTTnet.MqttApplicationMessage args, uint id)
    {
        try
        {
            var json = Utils.ZipHelper.ConvertPayloadFromZip(args);

            if (json == null)
            {
                return Task.CompletedTask;
            }

            var triggers = JsonSerializer.Deserialize<List<TimeTriggerDto>>(json, _jsonSerializerOptions);
            if (triggers != null)
            {
                // Follows the same replace-and-notify steps as CurrentTriggersHandler, applied to
                // the history list.
                _historyTriggers = triggers;
                HistoryTriggersChanged?.Invoke(this, _historyTriggers);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, $"{nameof(SchedulerService)}.{nameof(HistoryTriggersHandler)}");
        }

        return Task.CompletedTask;
    }

    private Task JobsHandler(MQTTnet.MqttApplicationMessage args, uint identifier)
    {
        var data = Utils.ZipHelper.ConvertPayloadFromZip(args);

        var temp = args.Topic.Split('/');
        if (temp.Length > 0)
        {
            // Wildcard matches whose last segment is not a number, such as add or reorder, are
            // ignored.
            if (!int.TryParse(temp[^1], out var jobId))
            {
                return Task.CompletedTask;
            }

            // An empty payload removes the job. Remove with an out parameter hands the removed
            // instance to the event, and an unknown id raises nothing.
            if (string.IsNullOrEmpty(data))
            {
                if (_jobs.Remove(jobId, out var jobDto))
                {
                    JobsChanged?.Invoke(this, new CollectionChangedEventArgs<JobDto>
                    {
                        OldItem = jobDto,
                        Reason = CollectionChangedReason.Removed,
                    });
                }
            }
            else
            {
                // There is no try/catch here, so malformed JSON throws out of the handler to the
                // dispatcher, unlike in the trigger handlers.
                var dto = JsonSerializer.Deserialize<JobDto>(data, _jsonSerializerOptions);
                if (dto == null)
                {
                    return Task.CompletedTask;
                }
                var reason = CollectionChangedReason.None;

                JobDto jobDto;

                // An existing job keeps its instance and is refreshed through JobDto.Update. A new
                // job is stored as the deserialized object, keyed by the topic id rather than its
                // own JobId.
                if (_jobs.TryGetValue(jobId, out var job))
                {
                    jobDto = job;
                    job.Update(dto);
                    reason = CollectionChangedReason.Updated;

                }
                else
                {
                    jobDto = dto;

                    _jobs.Add(jobId, jobDto);
                    reason = CollectionChangedReason.Add;
                }

                JobsChanged?.Invoke(this, new CollectionChangedEventArgs<JobDto>
                {
                    NewItem = jobDto,
                    Reason = reason,
                });
            }
        }
        return Task.CompletedTask;
    }
}
