namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// One action of a job (list on …/v1/command/testjobactions). The client reads no member of it.
/// </summary>
public class JobActionDto
{
}
