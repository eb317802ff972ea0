/*
 * Keeps a local copy of groups and their actions from MQTT messages, and publishes commands that
 * change them. Start subscribes to one topic level under groups. GroupsHandler adds, updates or
 * removes a DmxGroupDto in _dmxGroups, and each newly added group gets its own subscription, whose
 * messages ActionsHandler applies to that group's Actions. Every change raises GroupsChanged or
 * ActionsChanged synchronously. The public command methods only publish; the local collections
 * change only through the subscription handlers. Stop drops all subscriptions and the cached
 * groups.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Data.MultiplayerDto;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Microsoft.Extensions.Logging;
using MQTTnet;

namespace Talneto.ControlX.UIClient.Service.Subservices;

/// <summary>
/// Serviço responsável pela comunicação com o serviço de jobs do ControlX.
/// Deve ser singleton
/// </summary>
public class ActionService
{
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private readonly ILogger<ControlXService> _logger;
    private const string BASE_TOPIC = "talneto/cx";
    /// <summary>
    /// The trailing + matches one level, so GroupsHandler sees topics ending in a group id such as
    /// talneto/cx/svc/v1/groups/7.
    /// </summary>
    private const string GROUPS_TOPIC_PATTERN = "{0}/{1}/v1/groups/+";
    /// <summary>
    /// This is subscribed once per known group, and the + takes the action index, as in
    /// talneto/cx/svc/v1/groups/7/3. Command topics such as groups/7/level or groups/7/rename also
    /// fit this pattern, but ActionsHandler drops them because "level" and "rename" don't parse as
    /// integers.
    /// </summary>
    private const string ACTIONS_TOPIC_PATTERN = "{0}/{1}/v1/groups/{2}/+";
    /// <summary>
    /// The dispatcher returns this subscription id in Start, and Stop passes it back to
    /// Unsubscribe.
    /// </summary>
    private uint _groupsTopicId;

    private const string GROUPS_SETLEVEL_TOPIC_PATTERN = "{0}/{1}/v1/groups/{2}/level";
    /// <summary>
    /// Action topics put the action index after the group id and a verb after that: group 7, index
    /// 3 gives talneto/cx/svc/v1/groups/7/3/level. Being one level deeper, they don't match
    /// ACTIONS_TOPIC_PATTERN.
    /// </summary>
    private const string ACTION_SETLEVEL_TOPIC_PATTERN = "{0}/{1}/v1/groups/{2}/{3}/level";
    private const string ACTION_MOVETO_TOPIC_PATTERN = "{0}/{1}/v1/groups/{2}/{3}/moveto";
    private const string ACTION_REORDER_TOPIC_PATTERN = "{0}/{1}/v1/groups/{2}/{3}/reorder";
    private const string GROUPS_RENAME_TOPIC_PATTERN = "{0}/{1}/v1/groups/{2}/rename";
    private const string GROUPS_ALLLEVEL_TOPIC_PATTERN = "{0}/{1}/v1/groups/all/level";
    private const string GROUPS_ADDGROUP_TOPIC_PATTERN = "{0}/{1}/v1/groups/add";
    private const string GROUPS_DELETE_TOPIC_PATTERN = "{0}/{1}/v1/groups/delete";
    private const string GROUPS_ALL_ACTIONS_OFF_PATTERN = "{0}/{1}/v1/groups/off";

    /// <summary>
    /// Each read returns a new list, so adding to it or removing from it leaves _dmxGroups
    /// unchanged; the DmxGroupDto objects themselves are shared.
    /// </summary>
    public List<DmxGroupDto> Groups => _dmxGroups.Values.ToList();
    public event EventHandler<CollectionChangedEventArgs<DmxPlayerTaskDto>>? ActionsChanged;
    public event EventHandler<CollectionChangedEventArgs<DmxGroupDto>>? GroupsChanged;

    /// <summary>
    /// Keyed by DmxGroupDto.Id as read from the group payload; only the MQTT handlers and Stop fill
    /// or empty it.
    /// </summary>
    private readonly ConcurrentDictionary<int, DmxGroupDto> _dmxGroups = [];
    private string _serviceId = string.Empty;
    private string _groupsTopic = string.Empty;

    /// <summary>
    /// Maps a group id to the dispatcher id of its action subscription; an existing entry prevents
    /// a second subscription for the same group.
    /// </summary>
    private readonly Dictionary<int, uint> _actionsTopicIds = new();

    public ActionService(MqttMessageDispatcher messageDispatcher, JsonSerializerOptions jsonSerializerOptions, ILogger<ControlXService> logger)
    {
        _messageDispatcher = messageDispatcher;
        _jsonSerializerOptions = jsonSerializerOptions;
        _logger = logger;
    }

    /// <summary>
    /// Levels above 100 are sent as 100; negative values pass through unchanged.
    /// </summary>
    public async Task SetAllGroupLevel(int level)
    {
        // This publishes to groups/all/level, which is two levels below groups, so GroupsHandler's
        // single-level wildcard does not receive it.
        string topic = string.Format(GROUPS_ALLLEVEL_TOPIC_PATTERN, BASE_TOPIC, _serviceId);
        if (level > 100)
        {
            level = 100;
        }
        string payload = level.ToString();

        await _messageDispatcher.PublishStringAsync(topic, payload);
    }

    public async Task UpdateGroupLevel(int id, int level)
    {
        // Unknown group ids publish nothing; the check is against the local copy only.
        if (_dmxGroups.TryGetValue(id, out _))
        {
            string topic = string.Format(GROUPS_SETLEVEL_TOPIC_PATTERN, BASE_TOPIC, _serviceId, id);
            // The JSON form of an int is its digits, so level 40 goes out as "40". No clamping is
            // done here, unlike in SetAllGroupLevel.
            string payload = JsonSerializer.Serialize(level, _jsonSerializerOptions);
            await _messageDispatcher.PublishStringAsync(topic, payload);
        }
    }

    public async Task RenameGroup(int id, string name)
    {
        // Same local guard as UpdateGroupLevel; the name is sent as the raw payload, not as a JSON
        // string.
        if (_dmxGroups.TryGetValue(id, out _))
        {
            string topic = string.Format(GROUPS_RENAME_TOPIC_PATTERN, BASE_TOPIC, _serviceId, id);
            await _messageDispatcher.PublishStringAsync(topic, name);
        }
    }

    public async Task CreateNewGroup()
    {
        // The request carries Id 0, level 100 and an empty name. Nothing is put into _dmxGroups
        // here; a group appears only once a groups/{id} message reaches GroupsHandler.
        var dto = new DmxGroupDto { Id = 0, Level = 100, Name = string.Empty };
        var payload = JsonSerializer.Serialize(dto, _jsonSerializerOptions);
        var topic = string.Format(GROUPS_ADDGROUP_TOPIC_PATTERN, BASE_TOPIC, _serviceId);
        await _messageDispatcher.PublishStringAsync(topic, payload);
    }

    public async Task RemoveGroup(int id)
    {
        // The id travels in the payload, so 7 becomes "7" on groups/delete. Unlike the update
        // methods, no local lookup is made first.
        var topic = string.Format(GROUPS_DELETE_TOPIC_PATTERN, BASE_TOPIC, _serviceId);
        var payload = id.ToString();
        await _messageDispatcher.PublishStringAsync(topic, payload);
    }

    public async Task Update(DmxPlayerTaskDto action)
    {
        string GROUP_TOPIC_PATTERN = ACTION_SETLEVEL_TOPIC_PATTERN;
        // Group and index come from the action itself, which AddOrUpdateAction set from the topic,
        // so the publish addresses the same slot the action was received on.
        string topic = string.Format(GROUP_TOPIC_PATTERN, BASE_TOPIC, _serviceId, action.GroupId, action.Idx);
        string level = JsonSerializer.Serialize(action.Level, _jsonSerializerOptions);

        await _messageDispatcher.PublishStringAsync(topic, level);
    }

    public async Task MoveTo(int fromId, int order, int toId)
    {
        // Moving within the same group publishes nothing.
        if (fromId == toId)
        {
            return;
        }

        string GROUP_TOPIC_PATTERN = ACTION_MOVETO_TOPIC_PATTERN;
        // The topic names the source group and action index, and the payload names the target
        // group: MoveTo(2, 5, 4) publishes "4" on groups/2/5/moveto.
        string topic = string.Format(GROUP_TOPIC_PATTERN, BASE_TOPIC, _serviceId, fromId, order);
        string toIdPayload = JsonSerializer.Serialize(toId, _jsonSerializerOptions);

        await _messageDispatcher.PublishStringAsync(topic, toIdPayload);
    }

    public async Task ReorderAction(int groupId, int order, int newOrder)
    {
        // An unchanged position publishes nothing.
        if (order == newOrder)
        {
            return;
        }
        string GROUP_TOPIC_PATTERN = ACTION_REORDER_TOPIC_PATTERN;
        // For example, ReorderAction(3, 1, 4) publishes "4" on groups/3/1/reorder.
        string topic = string.Format(GROUP_TOPIC_PATTERN, BASE_TOPIC, _serviceId, groupId, order);
        string newOrderPayload = JsonSerializer.Serialize(newOrder, _jsonSerializerOptions);

        await _messageDispatcher.PublishStringAsync(topic, newOrderPayload);
    }

    public async Task OffAllActions()
    {
        string GROUP_TOPIC_PATTERN = GROUPS_ALL_ACTIONS_OFF_PATTERN;
        string topic = string.Format(GROUP_TOPIC_PATTERN, BASE_TOPIC, _serviceId);
        // The payload is the JSON number 0, sent as "0".
        string pay = JsonSerializer.Serialize(0, _jsonSerializerOptions);

        await _messageDispatcher.PublishStringAsync(topic, pay);
    }


    /// <summary>
    /// Runs for each message on a groups/{id}/+ subscription. The second-to-last topic part is the
    /// group id and the last is the action index; topics whose tail is not two integers are
    /// ignored. A payload that converts to null deletes the action, and anything else is parsed as
    /// a DmxPlayerTaskDto.
    /// </summary>
    private Task ActionsHandler(MqttApplicationMessage args, uint id)
    {
        string[] topicParts = args.Topic.Split('/');
        if (topicParts.Length > 2 &&
            int.TryParse(topicParts[^2], out int groupId) &&
            int.TryParse(topicParts[^1], out int order))
        {
            string? payload = args.ConvertPayloadToString();
            if (payload != null)
            {
                AddOrUpdateAction(groupId, order, payload);
            }
            else
            {
                DeleteAction(groupId, order);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Handles groups/+ messages. The last topic part must be an integer, so groups/add,
    /// groups/delete and groups/off are ignored. With a payload, the group id comes from the JSON
    /// body rather than the topic; with a null payload, the id from the topic selects the group to
    /// delete.
    /// </summary>
    private async Task GroupsHandler(MqttApplicationMessage args, uint id)
    {
        string[] topicParts = args.Topic.Split('/');
        if (topicParts.Length > 0 &&
            int.TryParse(topicParts[^1], out int groupId))
        {
            if (args.ConvertPayloadToString() != null)
            {
                await AddOrUpdateGroup(args.ConvertPayloadToString()!);
            }
            else
            {
                await DeleteGroup(groupId);
            }
        }
    }

    private void AddOrUpdateAction(int groupId, int order, string payload)
    {
        // Actions for a group not in _dmxGroups are dropped, so they are kept only after that
        // group's message has been handled.
        if (_dmxGroups.TryGetValue(groupId, out var grp))
        {
            var dto = JsonSerializer.Deserialize<DmxPlayerTaskDto>(payload, _jsonSerializerOptions);
            if (dto != null)
            {
                // An existing entry is updated in place, so a reference handed out by an earlier
                // Add event keeps seeing the current values.
                if (grp.Actions.TryGetValue(order, out var existing))
                {
                    existing.Name = dto.Name;
                    existing.Level = dto.Level;
                    // Group and index come from the topic, so Idx stays the dictionary key that
                    // later publishes address.
                    existing.GroupId = groupId;
                    existing.Idx = order;
                    existing.ActionType = dto.ActionType;
                    ActionsChanged?.Invoke(this, new CollectionChangedEventArgs<DmxPlayerTaskDto>
                    {
                        Reason = CollectionChangedReason.Updated,
                        NewItem = existing
                    });
                }
                else
                {
                    dto.GroupId = groupId;
                    dto.Idx = order;
                    grp.Actions.Add(order, dto);
                    ActionsChanged?.Invoke(this, new CollectionChangedEventArgs<DmxPlayerTaskDto>
                    {
                        Reason = CollectionChangedReason.Add,
                        NewItem = dto
                    });
                }
            }
        }
    }

    private void DeleteAction(int groupId, int order)
    {
        // Nothing is raised when the group or the index is unknown, so a repeated delete raises no
        // second event.
        if (_dmxGroups.TryGetValue(groupId, out var grp))
        {
            if (grp.Actions.Remove(order, out var existing))
            {
                ActionsChanged?.Invoke(this, new CollectionChangedEventArgs<DmxPlayerTaskDto>
                {
                    Reason = CollectionChangedReason.Removed,
                    OldItem = existing
                });
            }
        }
    }

    private async Task AddOrUpdateGroup(string payload)
    {
        // A JSON null payload returns here without changes.
        var dto = JsonSerializer.Deserialize<DmxGroupDto>(payload, _jsonSerializerOptions);
        if (dto == null)
        {
            return;
        }
        if (_dmxGroups.TryGetValue(dto.Id, out var existing))
        {
            // Only level, name and current are copied; the existing Actions dictionary and its
            // contents are left as they are.
            existing.Level = dto.Level;
            existing.Name = dto.Name;
            existing.Current = dto.Current;
            GroupsChanged?.Invoke(this, new CollectionChangedEventArgs<DmxGroupDto>
            {
                Reason = CollectionChangedReason.Updated,
                NewItem = existing
            });
        }
        else
        {
            // If the same id was stored after the TryGetValue above, the update factory keeps the
            // stored group instead of replacing it.
            _dmxGroups.AddOrUpdate(dto.Id, _ => dto, (_, g) => g);
            GroupsChanged?.Invoke(this, new CollectionChangedEventArgs<DmxGroupDto>
            {
                Reason = CollectionChangedReason.Add,
                NewItem = dto
            });
            // Subscribing only after the group is stored lets AddOrUpdateAction find the group for
            // the first action messages.
            await SubscribeToGroupActions(dto.Id);
        }
    }

    private async Task DeleteGroup(int groupId)
    {
        // The action subscription is dropped only when a group was actually removed.
        if (_dmxGroups.TryRemove(groupId, out var existing))
        {
            GroupsChanged?.Invoke(this, new CollectionChangedEventArgs<DmxGroupDto>
            {
                Reason = CollectionChangedReason.Removed,
                OldItem = existing
            });
            await UnsubscribeToGroupActions(groupId);
        }
    }

    private async Task SubscribeToGroupActions(int groupId)
    {
        // This guard keeps at most one action subscription per group id.
        if (!_actionsTopicIds.ContainsKey(groupId))
        {
            string topic = string.Format(ACTIONS_TOPIC_PATTERN, BASE_TOPIC, _serviceId, groupId);
            uint topicId = await _messageDispatcher.Subscribe(topic, ActionsHandler);
            _actionsTopicIds[groupId] = topicId;
        }
    }

    private async Task UnsubscribeToGroupActions(int groupId)
    {
        // Remove both returns the id and forgets it, so a second call for the same group does
        // nothing.
        if (_actionsTopicIds.Remove(groupId, out uint topicId))
        {
            await _messageDispatcher.Unsubscribe(topicId);
        }
    }

    public async Task Start(string serviceId)
    {
        // Every topic built in this class embeds _serviceId, so publishing should follow Start.
        // With serviceId "svc", the groups topic is talneto/cx/svc/v1/groups/+.
        _serviceId = serviceId;
        _groupsTopic = string.Format(GROUPS_TOPIC_PATTERN, BASE_TOPIC, _serviceId);
        _groupsTopicId = await _messageDispatcher.Subscribe(_groupsTopic, GroupsHandler);
    }

    /// <summary>
    /// Action subscription ids and groups are cleared here, so after a restart the groups arrive
    /// as new and their actions are subscribed again.
    /// </summary>
    public async Task Stop()
    {
        await _messageDispatcher.Unsubscribe(_groupsTopicId);
        foreach (uint topicId in _actionsTopicIds.Values)
        {
            await _messageDispatcher.Unsubscribe(topicId);
        }
        _actionsTopicIds.Clear();
        _dmxGroups.Clear();
    }
}
