using Talneto.ControlX.Data.SchedulerDto;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;

/// <summary>
/// The DTO of a job view model, the reverse of JobViewModel.CreateViewModel: a fresh
/// SchedulerJobDto for a scheduler job, null for any other job.
/// </summary>
public static class JobsToDto
{
    public static JobDto? ToDto(JobViewModel jobViewModel) =>
        jobViewModel is SchedulerJobViewModel schedulerJob ? schedulerJob.ToDto() : null;
}
