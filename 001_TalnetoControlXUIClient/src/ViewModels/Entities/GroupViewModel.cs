using System.Collections.ObjectModel;
using System.Reactive.Linq;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Data.MultiplayerDto;
using Talneto.ControlX.UIClient.Service;

namespace Talneto.ControlX.UIClient.ViewModels.Entities;

/// <summary>
/// A group of scenarios as the service screen's overview shows it: its place, name and scenarios.
/// Built with a service (the Actions section), it also renames, sets the level, removes the group
/// and reorders its scenarios; values from the controller come in through <see cref="Apply"/>,
/// <see cref="AddOrUpdateTask"/> and <see cref="RemoveTask"/> and are not sent back.
/// </summary>
public partial class GroupViewModel : ViewModelBase
{
    /// <summary>
    /// The spinner changes the level step by step; only the level it rests on is sent.
    /// </summary>
    private static readonly TimeSpan LevelSendDelay = TimeSpan.FromMilliseconds(300);

    private readonly ControlXService? _service;
    private string _savedName;
    private int? _current;
    private bool _applying;

    [Reactive] private int _order;
    [Reactive] private string _name;
    [Reactive] private bool _isEditing;
    [Reactive] private int _level;
    [Reactive] private PlayerTaskViewModel? _activeAction;

    public GroupViewModel(DmxGroupDto group, int order, ControlXService? service = null)
    {
        _service = service;
        Id = group.Id;
        Order = order;
        Name = group.Name;
        _savedName = group.Name;
        _level = group.Level;
        PlayerTasks = new ObservableCollection<PlayerTaskViewModel>(group.Actions.OrderBy(action => action.Key)
            .Select(action => service != null ? new PlayerTaskViewModel(action.Value, service) : new PlayerTaskViewModel
            {
                Name = action.Value.Name,
                Level = action.Value.Level,
                IsActive = group.Current == action.Key,
            }));
        _current = group.Current;
        UpdateTaskFlags();

        CanClear = this.WhenAnyValue(x => x.PlayerTasks.Count, count => count == 0);
        this.WhenAnyValue(x => x.Level)
            .Skip(1)
            .Where(_ => !_applying)
            .Throttle(LevelSendDelay)
            .Subscribe(level => _ = _service?.UpdateGroupLevel(Id, level));
    }

    public int Id { get; }

    public ObservableCollection<PlayerTaskViewModel> PlayerTasks { get; }

    /// <summary>
    /// Only an empty group can be removed, so no scenario goes with it.
    /// </summary>
    public IObservable<bool> CanClear { get; }

    /// <summary>
    /// Takes the controller's group values; a name being edited is kept until the edit ends.
    /// </summary>
    public void Apply(DmxGroupDto group)
    {
        _applying = true;
        try
        {
            Level = group.Level;
        }
        finally
        {
            _applying = false;
        }
        _savedName = group.Name;
        if (!IsEditing)
            Name = group.Name;
        _current = group.Current;
        UpdateTaskFlags();
    }

    /// <summary>
    /// A scenario of the group came or changed; the list stays in order.
    /// </summary>
    public void AddOrUpdateTask(DmxPlayerTaskDto task)
    {
        var existing = PlayerTasks.FirstOrDefault(t => t.Order == task.Idx);
        if (existing != null)
            existing.Apply(task);
        else if (_service != null)
            PlayerTasks.Insert(PlayerTasks.Count(t => t.Order < task.Idx), new PlayerTaskViewModel(task, _service));
        UpdateTaskFlags();
    }

    public void RemoveTask(int order)
    {
        var existing = PlayerTasks.FirstOrDefault(t => t.Order == order);
        if (existing != null)
            PlayerTasks.Remove(existing);
        UpdateTaskFlags();
    }

    [ReactiveCommand]
    private async Task Rename()
    {
        IsEditing = false;
        if (_service == null || Name == _savedName)
            return;
        _savedName = Name;
        await _service.RenameGroup(Id, Name);
    }

    /// <summary>
    /// The edit box's focus loss cancels too, and it comes before the ✓ button's press; the cancel
    /// waits a turn so that the press renames first (then there is nothing left to restore).
    /// </summary>
    [ReactiveCommand]
    private void CancelRename() => Dispatcher.UIThread.Post(() =>
    {
        IsEditing = false;
        Name = _savedName;
    });

    [ReactiveCommand]
    private async Task Clear()
    {
        if (_service != null)
            await _service.RemoveGroup(Id);
    }

    [ReactiveCommand]
    private async Task MoveUp(PlayerTaskViewModel task) => await Reorder(task, task.Order - 1);

    [ReactiveCommand]
    private async Task MoveDown(PlayerTaskViewModel task) => await Reorder(task, task.Order + 1);

    [ReactiveCommand]
    private async Task MoveToStart(PlayerTaskViewModel task) => await Reorder(task, PlayerTasks.Min(t => t.Order));

    [ReactiveCommand]
    private async Task MoveToEnd(PlayerTaskViewModel task) => await Reorder(task, PlayerTasks.Max(t => t.Order));

    private async Task Reorder(PlayerTaskViewModel task, int newOrder)
    {
        if (_service != null)
            await _service.ReorderAction(Id, task.Order, newOrder);
    }

    /// <summary>
    /// The first and last scenario can't move further; the one the group plays is its active action.
    /// </summary>
    private void UpdateTaskFlags()
    {
        for (var i = 0; i < PlayerTasks.Count; i++)
        {
            PlayerTasks[i].IsFirst = i == 0;
            PlayerTasks[i].IsLast = i == PlayerTasks.Count - 1;
            PlayerTasks[i].IsActive = PlayerTasks[i].Order == _current;
        }
        ActiveAction = PlayerTasks.FirstOrDefault(t => t.Order == _current);
    }
}
