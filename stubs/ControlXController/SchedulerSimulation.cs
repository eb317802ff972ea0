// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The scheduler's jobs, kept in memory in their order; each SchedulerJobDto's Order is its position 1..n. Published retained:
//   .../ccx/scheduler/jobs/<id>     JSON JobDto, serialized as JobDto so a SchedulerJobDto carries "$type":"scheduler" first
//   .../ccx/scheduler/triggers      JSON List<TimeTriggerDto>: the on and off times of the enabled jobs
//   .../ccx/scheduler/history       JSON List<TimeTriggerDto>: triggers already fired (none; the stand-in runs no jobs)
// Commands (not retained, from the client):
//   .../ccx/scheduler/jobs/add      JSON JobDto (JobId 0): stored at the end under the next id and published
//   .../ccx/scheduler/jobs/edit     JSON JobDto (JobId in the body): replaces the stored job in place, re-published
//   .../ccx/scheduler/jobs/delete   JSON int list: each job removed and its topic cleared (empty retained message)
//   .../ccx/scheduler/jobs/reorder  JSON ShedulerJobReorderDto {Name: job id text, Order: new position from 1}: the job
//                                   moves there
// After each change the orders are renumbered and every job whose Order changed is re-published.
//   .../v1/command/testjobactions   JSON List<JobActionDto>: recorded as a history message
using System.Globalization;
using MQTTnet;
using Talneto.ControlX.Common.SchedulerDto;
using Talneto.ControlX.Data.SchedulerDto;

namespace ControlXController;

public sealed class SchedulerSimulation : IControllerComponent
{
    private const string Source = "Scheduler";

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private static readonly List<DayOfWeek> EveryDay = Enum.GetValues<DayOfWeek>().ToList();

    private readonly List<JobDto> _jobs =
    [
        new SchedulerJobDto
        {
            JobId = 1, Name = "Evening show", Order = 1,
            Days = [DayOfWeek.Friday, DayOfWeek.Saturday],
            OnTime = new TimeTriggerDto { TimeType = 0, Time = TimeSpan.FromMinutes(15), Actions = [new JobActionDto { Topic = "v1/groups/1/1/level", Payload = "100" }] },
            OffTime = new TimeTriggerDto { TimeType = 2, Time = new TimeSpan(23, 30, 0), Actions = [new JobActionDto { Topic = "v1/groups/off", Payload = "0" }] },
        },
        new SchedulerJobDto
        {
            JobId = 2, Name = "Night lights", Order = 2, Days = EveryDay, ExcludeDates = [new DateOnly(2025, 12, 31)],
            OnTime = new TimeTriggerDto { TimeType = 0, Time = TimeSpan.Zero, Actions = [new JobActionDto { Topic = "v1/groups/2/1/level", Payload = "60" }] },
            OffTime = new TimeTriggerDto { TimeType = 1, Time = TimeSpan.FromMinutes(-30), Actions = [new JobActionDto { Topic = "v1/groups/off", Payload = "0" }] },
        },
        new SchedulerJobDto
        {
            JobId = 3, Name = "Morning off", Order = 3, IsEnabled = false,
            Days = [DayOfWeek.Monday, DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Thursday, DayOfWeek.Friday],
            OnTime = new TimeTriggerDto { TimeType = 2, Time = new TimeSpan(7, 0, 0), Actions = [new JobActionDto { Topic = "v1/groups/off", Payload = "0" }] },
        },
    ];

    public SchedulerSimulation(ControllerLink link, HistoryLog history)
    {
        _link = link;
        _history = history;
    }

    /// <summary>The jobs in their order.</summary>
    public IReadOnlyList<JobDto> Jobs => _jobs.ToList();

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("ccx/scheduler/jobs/add", OnAddAsync);
        await _link.SubscribeAsync("ccx/scheduler/jobs/edit", OnEditAsync);
        await _link.SubscribeAsync("ccx/scheduler/jobs/delete", OnDeleteAsync);
        await _link.SubscribeAsync("ccx/scheduler/jobs/reorder", OnReorderAsync);
        await _link.SubscribeAsync("v1/command/testjobactions", OnTestActionsAsync);

        foreach (var job in _jobs)
            await PublishAsync(job);
        await PublishTriggersAsync();
        await _link.PublishJsonAsync("ccx/scheduler/history", new List<TimeTriggerDto>());
    }

    private async Task OnAddAsync(MqttApplicationMessage message)
    {
        var job = _link.ReadJson<JobDto>(message);
        if (job == null)
            return;
        job.JobId = _jobs.Count == 0 ? 1 : _jobs.Max(j => j.JobId) + 1;
        _jobs.Add(job);
        await PublishRenumberedAsync([job]);
        await PublishTriggersAsync();
        await _history.InfoAsync(Source, $"Job \"{job.Name}\" added");
    }

    private async Task OnEditAsync(MqttApplicationMessage message)
    {
        var job = _link.ReadJson<JobDto>(message);
        if (job == null)
            return;
        var index = _jobs.FindIndex(j => j.JobId == job.JobId);
        if (index < 0)
        {
            await _history.WarningAsync(Source, $"Job {job.JobId} not found");
            return;
        }
        _jobs[index] = job;
        await PublishRenumberedAsync([job]);
        await PublishTriggersAsync();
        await _history.InfoAsync(Source, $"Job \"{job.Name}\" changed");
    }

    private async Task OnDeleteAsync(MqttApplicationMessage message)
    {
        foreach (var id in _link.ReadJson<List<int>>(message) ?? [])
        {
            var job = _jobs.FirstOrDefault(j => j.JobId == id);
            if (job == null)
            {
                await _history.WarningAsync(Source, $"Job {id} not found");
                continue;
            }
            _jobs.Remove(job);
            await _link.ClearAsync($"ccx/scheduler/jobs/{id}");
            await _history.WarningAsync(Source, $"Job \"{job.Name}\" deleted");
        }
        await PublishRenumberedAsync([]);
        await PublishTriggersAsync();
    }

    private async Task OnReorderAsync(MqttApplicationMessage message)
    {
        var reorder = _link.ReadJson<ShedulerJobReorderDto>(message);
        if (reorder == null)
            return;
        var job = int.TryParse(reorder.Name, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
            ? _jobs.FirstOrDefault(j => j.JobId == id)
            : null;
        if (job == null)
        {
            await _history.WarningAsync(Source, $"Job \"{reorder.Name}\" not found");
            return;
        }
        _jobs.Remove(job);
        _jobs.Insert(Math.Clamp(reorder.Order, 1, _jobs.Count + 1) - 1, job);
        await PublishRenumberedAsync([]);
        await _history.InfoAsync(Source, $"Job \"{job.Name}\" moved to position {_jobs.IndexOf(job) + 1}");
    }

    private async Task OnTestActionsAsync(MqttApplicationMessage message)
    {
        var actions = _link.ReadJson<List<JobActionDto>>(message) ?? [];
        await _history.InfoAsync(Source, $"Test of {actions.Count} job action(s) run: "
                                         + string.Join("; ", actions.Select(a => $"{a.Topic} = {a.Payload}")));
    }

    private Task PublishAsync(JobDto job) => _link.PublishJsonAsync($"ccx/scheduler/jobs/{job.JobId}", job);

    /// <summary>Sets each job's Order to its position and publishes the changed jobs and those given.</summary>
    private async Task PublishRenumberedAsync(List<JobDto> changed)
    {
        for (var i = 0; i < _jobs.Count; i++)
        {
            if (_jobs[i] is SchedulerJobDto job && job.Order != i + 1)
            {
                job.Order = i + 1;
                changed.Add(job);
            }
        }
        foreach (var job in changed.Distinct())
            await PublishAsync(job);
    }

    private Task PublishTriggersAsync() =>
        _link.PublishJsonAsync("ccx/scheduler/triggers", _jobs.OfType<SchedulerJobDto>().Where(j => j.IsEnabled)
            .SelectMany(j => j.OffTime.Actions.Count == 0 ? [j.OnTime] : new[] { j.OnTime, j.OffTime }).ToList());
}
