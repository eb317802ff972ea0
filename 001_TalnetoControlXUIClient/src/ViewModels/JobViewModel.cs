/*
 * Holds a job's display state as reactive properties that Update refreshes from a JobDto, and
 * raises CloseRequest when a subclass calls RequestClose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels;

public partial class JobViewModel : ViewModelBase
{
    [Reactive]
    private int _jobId;

    [Reactive]
    private bool _isEnabled = true;

    [Reactive]
    private bool _isSelected;
    
    [Reactive]
    private int _order;


    [Reactive]
    private string _name = string.Empty;

    public event EventHandler? CloseRequest;

    public virtual void Update(JobDto jobDto)
    {
        JobId = jobDto.JobId;
        Name = jobDto.Name;
    }

    /// <summary>
    /// Only JobId and Name carry over, so the copy has IsEnabled true, IsSelected false and Order
    /// zero unless a subclass overrides Copy.
    /// </summary>
    public virtual JobViewModel Copy() => new()
    {
        JobId = JobId,
        Name = Name
    };

    protected virtual void RequestClose() => CloseRequest?.Invoke(this, EventArgs.Empty);


    public virtual void OnLanguageChanged()
    {
    }

    public static JobViewModel? CreateViewModel(JobDto jobDto, ControlXService controlXService)
    {
        // Only a SchedulerJobDto yields a view model; any other DTO type gives null.
        return jobDto is SchedulerJobDto schedulerJobDto ? new SchedulerJobViewModel(schedulerJobDto, controlXService) : null;
    }
}
