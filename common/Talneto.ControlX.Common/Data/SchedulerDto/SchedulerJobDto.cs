namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// A job run by the scheduler.
/// </summary>
public class SchedulerJobDto : JobDto
{
}
