// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Groups and their actions (scenarios), kept in memory. Published retained:
//   .../v1/groups/<gid>          JSON DmxGroupDto {Id, Level, Name, Current, Actions: {}}; Actions stays empty, each
//                                action has its own topic (the client adds actions only from those, with events)
//   .../v1/groups/<gid>/<order>  JSON DmxPlayerTaskDto {Name, Level, GroupId, Idx = order, ActionType}; orders are 1..n
// A deleted group or a vanished order is cleared with an empty retained message. Current is the order of the
// first action with Level > 0, or null. Commands (not retained, from the client):
//   .../v1/groups/all/level              integer text: every group's level
//   .../v1/groups/<gid>/level            JSON int: the group's level
//   .../v1/groups/<gid>/rename           raw text: the group's name
//   .../v1/groups/add                    JSON DmxGroupDto (Id 0): a new group with the next id ("Group <id>" if unnamed)
//   .../v1/groups/delete                 id text: the group and its actions are cleared
//   .../v1/groups/<gid>/<order>/level    JSON int: the action's level
//   .../v1/groups/<gid>/<order>/moveto   JSON int target group id: the action goes to the end of that group
//   .../v1/groups/<gid>/<order>/reorder  JSON int new order: the action moves there, the group is renumbered
//   .../v1/groups/off                    every action's level 0
using System.Globalization;
using System.Text.Json;
using MQTTnet;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Data.MultiplayerDto;

namespace ControlXController;

public sealed class GroupsSimulation : IControllerComponent
{
    private const string Source = "Actions";

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private readonly List<Group> _groups;

    /// <summary>Number of action topics published per group id, so orders that vanish can be cleared.</summary>
    private readonly Dictionary<int, int> _published = [];

    public GroupsSimulation(ControllerLink link, HistoryLog history)
    {
        _link = link;
        _history = history;
        _groups =
        [
            new Group(1, "Facade", 100, [Action("Rainbow", 100, 1), Action("Chase", 0, 1), Action("Strobe", 0, 0)]),
            new Group(2, "Roof", 80, [Action("Slow fade", 0, 1), Action("Sparkle", 60, 1)]),
            new Group(3, "Garden", 100, [Action("Warm white", 0, 0), Action("Night", 0, 1), Action("Party", 0, 1)]),
        ];
    }

    /// <summary>Called when the number of scenarios changes (the project's totals follow it).</summary>
    public Func<Task>? CountsChanged { get; set; }

    public int ScenarioCount => _groups.Sum(g => g.Actions.Count);

    /// <summary>Snapshot of the groups as published: group id, name, level, and the actions in order.</summary>
    public IReadOnlyList<DmxGroupDto> Groups => _groups.Select(g =>
    {
        var dto = GroupDto(g);
        for (var i = 0; i < g.Actions.Count; i++)
            dto.Actions[i + 1] = ActionDto(g, i);
        return dto;
    }).ToList();

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("v1/groups/+/level", OnGroupLevelAsync);
        await _link.SubscribeAsync("v1/groups/+/rename", OnRenameAsync);
        await _link.SubscribeAsync("v1/groups/add", OnAddAsync);
        await _link.SubscribeAsync("v1/groups/delete", OnDeleteAsync);
        await _link.SubscribeAsync("v1/groups/off", OnOffAsync);
        await _link.SubscribeAsync("v1/groups/+/+/level", OnActionLevelAsync);
        await _link.SubscribeAsync("v1/groups/+/+/moveto", OnMoveToAsync);
        await _link.SubscribeAsync("v1/groups/+/+/reorder", OnReorderAsync);

        foreach (var group in _groups)
            await PublishGroupAsync(group, withActions: true);
    }

    private async Task OnGroupLevelAsync(MqttApplicationMessage message)
    {
        var segments = message.Topic.Split('/');
        if (segments[^2] == "all")
        {
            var level = int.Parse(message.ConvertPayloadToString() ?? "", CultureInfo.InvariantCulture);
            foreach (var group in _groups)
            {
                group.Level = level;
                await PublishGroupAsync(group, withActions: false);
            }
            await _history.InfoAsync(Source, $"All groups set to level {level}");
            return;
        }

        var target = await FindGroupAsync(segments[^2]);
        if (target == null)
            return;
        target.Level = _link.ReadJson<int>(message);
        await PublishGroupAsync(target, withActions: false);
        await _history.InfoAsync(Source, $"Group \"{target.Name}\" set to level {target.Level}");
    }

    private async Task OnRenameAsync(MqttApplicationMessage message)
    {
        var group = await FindGroupAsync(message.Topic.Split('/')[^2]);
        if (group == null)
            return;
        var old = group.Name;
        group.Name = message.ConvertPayloadToString() ?? string.Empty;
        await PublishGroupAsync(group, withActions: false);
        await _history.InfoAsync(Source, $"Group \"{old}\" renamed to \"{group.Name}\"");
    }

    private async Task OnAddAsync(MqttApplicationMessage message)
    {
        var dto = _link.ReadJson<DmxGroupDto>(message) ?? new DmxGroupDto { Level = 100 };
        var id = _groups.Count == 0 ? 1 : _groups.Max(g => g.Id) + 1;
        var group = new Group(id, string.IsNullOrEmpty(dto.Name) ? $"Group {id}" : dto.Name, dto.Level, []);
        _groups.Add(group);
        await PublishGroupAsync(group, withActions: true);
        await _history.InfoAsync(Source, $"Group \"{group.Name}\" added");
    }

    private async Task OnDeleteAsync(MqttApplicationMessage message)
    {
        var group = await FindGroupAsync(message.ConvertPayloadToString());
        if (group == null)
            return;
        _groups.Remove(group);
        group.Actions.Clear();
        await PublishActionsAsync(group);
        _published.Remove(group.Id);
        await _link.ClearAsync($"v1/groups/{group.Id}");
        await _history.WarningAsync(Source, $"Group \"{group.Name}\" deleted");
        await NotifyCountsAsync();
    }

    private async Task OnOffAsync(MqttApplicationMessage message)
    {
        foreach (var group in _groups)
        {
            foreach (var action in group.Actions)
                action.Level = 0;
            await PublishGroupAsync(group, withActions: true);
        }
        await _history.InfoAsync(Source, "All scenarios switched off");
    }

    private async Task OnActionLevelAsync(MqttApplicationMessage message)
    {
        var (group, index) = await FindActionAsync(message.Topic);
        if (group == null)
            return;
        var action = group.Actions[index];
        action.Level = _link.ReadJson<int>(message);
        await _link.PublishJsonAsync($"v1/groups/{group.Id}/{index + 1}", ActionDto(group, index));
        await PublishGroupAsync(group, withActions: false);
        await _history.InfoAsync(Source, $"Scenario \"{action.Name}\" of \"{group.Name}\" set to level {action.Level}");
    }

    private async Task OnMoveToAsync(MqttApplicationMessage message)
    {
        var (group, index) = await FindActionAsync(message.Topic);
        if (group == null)
            return;
        var target = await FindGroupAsync(_link.ReadJson<int>(message).ToString(CultureInfo.InvariantCulture));
        if (target == null || target == group)
            return;
        var action = group.Actions[index];
        group.Actions.RemoveAt(index);
        target.Actions.Add(action);
        await PublishGroupAsync(group, withActions: true);
        await PublishGroupAsync(target, withActions: true);
        await _history.InfoAsync(Source, $"Scenario \"{action.Name}\" moved from \"{group.Name}\" to \"{target.Name}\"");
    }

    private async Task OnReorderAsync(MqttApplicationMessage message)
    {
        var (group, index) = await FindActionAsync(message.Topic);
        if (group == null)
            return;
        var newOrder = Math.Clamp(_link.ReadJson<int>(message), 1, group.Actions.Count);
        var action = group.Actions[index];
        group.Actions.RemoveAt(index);
        group.Actions.Insert(newOrder - 1, action);
        await PublishGroupAsync(group, withActions: true);
        await _history.InfoAsync(Source, $"Scenario \"{action.Name}\" of \"{group.Name}\" moved to position {newOrder}");
    }

    private async Task<Group?> FindGroupAsync(string? idText)
    {
        var group = int.TryParse(idText, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
            ? _groups.FirstOrDefault(g => g.Id == id)
            : null;
        if (group == null)
            await _history.WarningAsync(Source, $"Group \"{idText}\" not found");
        return group;
    }

    /// <summary>The group and list index of the action addressed by .../v1/groups/&lt;gid&gt;/&lt;order&gt;/&lt;command&gt;.</summary>
    private async Task<(Group? Group, int Index)> FindActionAsync(string topic)
    {
        var segments = topic.Split('/');
        var group = await FindGroupAsync(segments[^3]);
        if (group != null && int.TryParse(segments[^2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var order)
            && order >= 1 && order <= group.Actions.Count)
            return (group, order - 1);
        if (group != null)
            await _history.WarningAsync(Source, $"Group \"{group.Name}\" has no scenario {segments[^2]}");
        return (null, 0);
    }

    /// <summary>Publishes the group (and, when asked, all its action topics, clearing orders that vanished).</summary>
    private async Task PublishGroupAsync(Group group, bool withActions)
    {
        await _link.PublishJsonAsync($"v1/groups/{group.Id}", GroupDto(group));
        if (withActions)
            await PublishActionsAsync(group);
    }

    private async Task PublishActionsAsync(Group group)
    {
        for (var i = 0; i < group.Actions.Count; i++)
            await _link.PublishJsonAsync($"v1/groups/{group.Id}/{i + 1}", ActionDto(group, i));
        var published = _published.GetValueOrDefault(group.Id);
        for (var order = group.Actions.Count + 1; order <= published; order++)
            await _link.ClearAsync($"v1/groups/{group.Id}/{order}");
        _published[group.Id] = group.Actions.Count;
    }

    private async Task NotifyCountsAsync()
    {
        if (CountsChanged != null)
            await CountsChanged();
    }

    private static DmxGroupDto GroupDto(Group group)
    {
        var playing = group.Actions.FindIndex(a => a.Level > 0);
        return new DmxGroupDto
        {
            Id = group.Id,
            Name = group.Name,
            Level = group.Level,
            Current = playing < 0 ? null : playing + 1,
        };
    }

    private static DmxPlayerTaskDto ActionDto(Group group, int index) => new()
    {
        Name = group.Actions[index].Name,
        Level = group.Actions[index].Level,
        GroupId = group.Id,
        Idx = index + 1,
        ActionType = group.Actions[index].ActionType,
    };

    private static Scenario Action(string name, int level, int actionType) => new() { Name = name, Level = level, ActionType = actionType };

    private sealed class Group(int id, string name, int level, List<Scenario> actions)
    {
        public int Id { get; } = id;
        public string Name { get; set; } = name;
        public int Level { get; set; } = level;
        public List<Scenario> Actions { get; } = actions;
    }

    private sealed class Scenario
    {
        public string Name { get; set; } = string.Empty;
        public int Level { get; set; }
        public int ActionType { get; set; }
    }
}
