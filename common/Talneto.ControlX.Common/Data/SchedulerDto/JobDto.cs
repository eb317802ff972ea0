using System.Text.Json.Serialization;

namespace Talneto.ControlX.Data.SchedulerDto;

/// <summary>
/// A scheduler job (…/ccx/scheduler/jobs/&lt;JobId&gt;). A SchedulerJobDto carries the discriminator
/// "$type": "scheduler" as the first JSON property; a job without it reads as a plain JobDto.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "$type")]
[JsonDerivedType(typeof(SchedulerJobDto), "scheduler")]
public class JobDto
{
    public int JobId { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Copies the values of another copy of this job into this instance.
    /// </summary>
    public virtual void Update(JobDto jobDto)
    {
        JobId = jobDto.JobId;
        Name = jobDto.Name;
    }
}
