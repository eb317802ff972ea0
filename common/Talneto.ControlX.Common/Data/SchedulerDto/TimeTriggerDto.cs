namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// One time of a job and the actions it runs (a job's on and off time; lists on
/// …/ccx/scheduler/triggers and …/ccx/scheduler/history).
/// </summary>
public class TimeTriggerDto
{
    /// <summary>
    /// 0 = sunset, 1 = sunrise (Time is then an offset, may be negative), 2 = clock time.
    /// </summary>
    public int TimeType { get; set; } = 2;

    public TimeSpan Time { get; set; }

    public List<JobActionDto> Actions { get; set; } = new();
}
