using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Data.MultiplayerDto;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Snackbar;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;

/// <summary>
/// The scheduler's jobs as cards, the job editor, and the scenarios running now. Service events
/// arrive on MQTT threads and are applied on the UI thread.
/// </summary>
public partial class SchedulerSectionViewModel : ServiceSection
{
    private readonly ControlXService _controlXService;
    private readonly CompositeDisposable _subscriptions = new();

    /// <summary>
    /// The job being edited (a copy, or a new job); null while the cards are shown.
    /// </summary>
    [Reactive] private SchedulerJobViewModel? _editor;

    protected override string _headerKey { get; set; } = "Scheduler";

    public SchedulerSectionViewModel(ControlXService controlXService, SnackbarService snackbarService)
    {
        _controlXService = controlXService;
        IsSimple = true;
        JobsCollection = new JobsCollectionViewModel(Jobs, controlXService, snackbarService);

        UiEvents.OnUi<CollectionChangedEventArgs<JobDto>>(h => controlXService.JobsChanged += h, h => controlXService.JobsChanged -= h, OnJobsChanged)
            .DisposeWith(_subscriptions);

        // Group and action changes come in bursts; the running scenarios are rebuilt once per burst.
        Observable.Merge(
                Observable.FromEventPattern<CollectionChangedEventArgs<DmxGroupDto>>(
                    h => controlXService.GroupsV2Changed += h, h => controlXService.GroupsV2Changed -= h).Select(_ => true),
                Observable.FromEventPattern<CollectionChangedEventArgs<DmxPlayerTaskDto>>(
                    h => controlXService.ActionsChanged += h, h => controlXService.ActionsChanged -= h).Select(_ => true))
            .Throttle(TimeSpan.FromMilliseconds(200))
            .OnUi(_ => RefreshWorkingScenarios())
            .DisposeWith(_subscriptions);

        // Read after subscribing, so no job falls between the two; AddOrUpdate matches by JobId.
        foreach (var job in controlXService.Jobs)
            AddOrUpdate(job);
        RefreshWorkingScenarios();
    }

    public ObservableCollection<JobViewModel> Jobs { get; } = new();

    public JobsCollectionViewModel JobsCollection { get; }

    /// <summary>
    /// The scenarios that are playing in their groups now.
    /// </summary>
    public ObservableCollection<PlayerTaskViewModel> WorkingScenarios { get; } = new();

    public override void Deactivate()
    {
        base.Deactivate();
        _subscriptions.Dispose();
    }

    [ReactiveCommand]
    private void OpenJob(SchedulerJobViewModel job) => Edit((SchedulerJobViewModel)job.Copy());

    [ReactiveCommand]
    private void CreateNewJob() => Edit(new SchedulerJobViewModel(new SchedulerJobDto(), _controlXService));

    private void Edit(SchedulerJobViewModel job)
    {
        job.CloseRequest += (_, _) =>
        {
            if (Editor == job)
                Editor = null;
        };
        Editor = job;
    }

    private void OnJobsChanged(CollectionChangedEventArgs<JobDto> e)
    {
        if (e.Reason == CollectionChangedReason.Removed && e.OldItem != null)
        {
            if (Jobs.FirstOrDefault(job => job.JobId == e.OldItem.JobId) is { } removed)
                Jobs.Remove(removed);
        }
        else if (e.NewItem != null)
        {
            AddOrUpdate(e.NewItem);
        }
    }

    private void AddOrUpdate(JobDto dto)
    {
        if (Jobs.FirstOrDefault(job => job.JobId == dto.JobId) is { } existing)
            existing.Update(dto);
        else if (JobViewModel.CreateViewModel(dto, _controlXService) is { } job)
            Jobs.Add(job);
    }

    private void RefreshWorkingScenarios()
    {
        WorkingScenarios.Clear();
        foreach (var group in _controlXService.GroupsV2.OrderBy(group => group.Id))
        {
            if (group.Current is { } current && group.Actions.TryGetValue(current, out var action))
                WorkingScenarios.Add(new PlayerTaskViewModel(action, _controlXService) { Name = $"{group.Name}: {action.Name}", IsActive = true });
        }
    }
}
