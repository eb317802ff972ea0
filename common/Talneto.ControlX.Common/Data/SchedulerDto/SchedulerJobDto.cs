namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// A job run by the scheduler: on the chosen days (and included dates, but never on excluded
/// dates) it runs the actions of its on time and, if set, of its off time.
/// </summary>
public class SchedulerJobDto : JobDto
{
    /// <summary>
    /// Place of the job in the scheduler's list, from 1.
    /// </summary>
    public int Order { get; set; }

    public bool IsEnabled { get; set; } = true;

    public List<DayOfWeek> Days { get; set; } = new();

    public List<DateOnly> IncludeDates { get; set; } = new();

    public List<DateOnly> ExcludeDates { get; set; } = new();

    public TimeTriggerDto OnTime { get; set; } = new();

    public TimeTriggerDto OffTime { get; set; } = new();

    public override void Update(JobDto jobDto)
    {
        base.Update(jobDto);
        if (jobDto is SchedulerJobDto job)
        {
            Order = job.Order;
            IsEnabled = job.IsEnabled;
            Days = job.Days;
            IncludeDates = job.IncludeDates;
            ExcludeDates = job.ExcludeDates;
            OnTime = job.OnTime;
            OffTime = job.OffTime;
        }
    }
}
