/*
 * Keeps an ordered list of group view models in step with the service. Group and scenario events
 * are merged into one stream of pending updates, and each update is applied and then announced
 * through Changed. Groups stay sorted by id, and their Order is renumbered 1 to n after each
 * insert or removal. Scenario events go to the group whose Id matches the task's GroupId.
 */
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Data.MultiplayerDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.ViewModels.Entities;

namespace Talneto.ControlX.UIClient.ViewModels.Sections;

/// <summary>
/// The groups of the controller and their scenarios, ordered by group id. Group and scenario events
/// arrive on MQTT threads; they are applied on the UI thread in the order they came.
/// </summary>
public class ActionsSectionViewModel : ServiceSection
{
    private readonly ControlXService _service;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly Subject<Unit> _changed = new();

    protected override string _headerKey { get; set; } = "Actions";

    public ActionsSectionViewModel(ControlXService service)
    {
        _service = service;
        IsSimple = true;
        ContextMenu = new ActionsContextMenu(service);

        // Each event is wrapped as a deferred action, so both kinds share one stream and one
        // ordering.
        Observable.Merge(
                Observable.FromEventPattern<CollectionChangedEventArgs<DmxGroupDto>>(
                    h => service.GroupsV2Changed += h, h => service.GroupsV2Changed -= h).Select(e => (Action)(() => OnGroupChanged(e.EventArgs))),
                Observable.FromEventPattern<CollectionChangedEventArgs<DmxPlayerTaskDto>>(
                    h => service.ActionsChanged += h, h => service.ActionsChanged -= h).Select(e => (Action)(() => OnActionChanged(e.EventArgs))))
            .OnUi(apply =>
            {
                apply();
                // This is signalled only after the change is in Groups, so subscribers see the
                // updated state.
                _changed.OnNext(Unit.Default);
            })
            .DisposeWith(_subscriptions);

        // Groups that came while the service started are read after subscribing; the events that
        // follow update them again.
        foreach (var group in service.GroupsV2.OrderBy(g => g.Id))
            AddOrUpdateGroup(group);
    }

    public ObservableCollection<GroupViewModel> Groups { get; } = new();

    /// <summary>
    /// Fires on the UI thread after each group or scenario change has been applied.
    /// </summary>
    public IObservable<Unit> Changed => _changed;

    public override void Deactivate()
    {
        base.Deactivate();
        // Unhooks the service events, so later group or scenario changes are no longer applied
        // here.
        _subscriptions.Dispose();
    }

    private void OnGroupChanged(CollectionChangedEventArgs<DmxGroupDto> e)
    {
        if (e.Reason == CollectionChangedReason.Removed && e.OldItem != null)
        {
            var group = Groups.FirstOrDefault(g => g.Id == e.OldItem.Id);
            if (group != null)
                Groups.Remove(group);
            // Runs even when no matching group was found, since it only rewrites Order values.
            Renumber();
        }
        else if (e.NewItem != null)
            AddOrUpdateGroup(e.NewItem);
    }

    private void OnActionChanged(CollectionChangedEventArgs<DmxPlayerTaskDto> e)
    {
        // A removal carries the task in OldItem, and an add or update carries it in NewItem. A
        // task whose GroupId matches no shown group is ignored.
        var task = e.Reason == CollectionChangedReason.Removed ? e.OldItem : e.NewItem;
        var group = task == null ? null : Groups.FirstOrDefault(g => g.Id == task.GroupId);
        if (group == null)
            return;
        if (e.Reason == CollectionChangedReason.Removed)
            group.RemoveTask(task!.Idx);
        else
            group.AddOrUpdateTask(task!);
    }

    private void AddOrUpdateGroup(DmxGroupDto dto)
    {
        var existing = Groups.FirstOrDefault(g => g.Id == dto.Id);
        if (existing != null)
        {
            existing.Apply(dto);
            return;
        }
        // The insert index is the number of groups with a smaller id. With ids 1, 3 and 7, a new
        // id 5 goes to index 2, and Renumber then gives orders 1 to 4. Renumber replaces the 0
        // passed as order.
        Groups.Insert(Groups.Count(g => g.Id < dto.Id), new GroupViewModel(dto, 0, _service));
        Renumber();
    }

    private void Renumber()
    {
        for (var i = 0; i < Groups.Count; i++)
            Groups[i].Order = i + 1;
    }
}
