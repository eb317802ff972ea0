using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;

/// <summary>
/// The actions one time of a job runs: add, remove, and test them on the controller.
/// </summary>
public partial class TriggerActionsViewModel : ViewModelBase
{
    private readonly ControlXService _controlXService;

    public TriggerActionsViewModel(IEnumerable<JobActionDto> actions, ControlXService controlXService)
    {
        _controlXService = controlXService;
        Actions = new ObservableCollection<JobActionViewModel>(
            actions.Select(action => new JobActionViewModel { Topic = action.Topic, Payload = action.Payload }));

        // Any added or removed row, or an edited topic or payload.
        Edited = Actions.ToObservableChangeSet()
            .AutoRefresh(action => action.Topic)
            .AutoRefresh(action => action.Payload)
            .Select(_ => Unit.Default);
    }

    public ObservableCollection<JobActionViewModel> Actions { get; }

    public IObservable<Unit> Edited { get; }

    public List<JobActionDto> ToDto() => Actions.Select(action => action.ToDto()).ToList();

    [ReactiveCommand]
    private void AddAction() => Actions.Add(new JobActionViewModel());

    [ReactiveCommand]
    private void RemoveAction(JobActionViewModel action) => Actions.Remove(action);

    /// <summary>
    /// Runs the actions on the controller now, as they stand in the editor.
    /// </summary>
    [ReactiveCommand]
    private async Task Test() => await _controlXService.TestActions(ToDto());
}
