namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// One trigger of the scheduler (lists on …/ccx/scheduler/triggers and …/ccx/scheduler/history).
/// The client reads no member of it.
/// </summary>
public class TimeTriggerDto
{
}
