namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// One action of a job: the payload the controller publishes to the topic (relative to the
/// service's topic). Lists of them go on …/v1/command/testjobactions.
/// </summary>
public class JobActionDto
{
    public string Topic { get; set; } = string.Empty;

    public string Payload { get; set; } = string.Empty;
}
