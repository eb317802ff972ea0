namespace Talneto.ControlX.Common.SchedulerDto;

/// <summary>
/// Moves a job (…/ccx/scheduler/jobs/reorder): Name carries the job id as text, Order the new
/// position.
/// </summary>
public class ShedulerJobReorderDto
{
    public string Name { get; set; } = string.Empty;

    public int Order { get; set; }
}
