using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.ViewModels.Entities;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// A running scenario (action) of a group, as App.axaml's template and the service screen's
/// group overview show it. Built with a service, a change of <see cref="Level"/> by the user is sent to
/// the controller (Update), the 0/100 commands set the level, and the scenario can move to another
/// group; values from the controller are applied with <see cref="Apply"/> and are not sent back.
/// </summary>
public partial class PlayerTaskViewModel : ViewModelBase
{
    /// <summary>
    /// Slider drags change the level many times a second; only the level it rests on is sent.
    /// </summary>
    private static readonly TimeSpan LevelSendDelay = TimeSpan.FromMilliseconds(300);

    private readonly ControlXService? _service;
    private bool _applying;

    [Reactive] private string _name = string.Empty;
    [Reactive] private bool _isDone;
    [Reactive] private string _lastStatus = string.Empty;
    [Reactive] private int _level;
    [Reactive] private bool _isActive;
    [Reactive] private bool _isLooped;
    [Reactive] private bool _isFirst;
    [Reactive] private bool _isLast;

    public PlayerTaskViewModel()
    {
    }

    public PlayerTaskViewModel(DmxPlayerTaskDto task, ControlXService service)
    {
        _service = service;
        GroupId = task.GroupId;
        Order = task.Idx;
        Apply(task);
        this.WhenAnyValue(x => x.Level)
            .Skip(1)
            .Where(_ => !_applying)
            .Throttle(LevelSendDelay)
            .Subscribe(level => _ = SendLevel(level));
    }

    /// <summary>
    /// The group the scenario belongs to (the first level of its topic).
    /// </summary>
    public int GroupId { get; }

    /// <summary>
    /// The scenario's place in its group, 1 first (the DTO's Idx, the last level of its topic).
    /// </summary>
    public int Order { get; }

    /// <summary>
    /// Takes the controller's values. ActionType 1 marks a looped scenario.
    /// </summary>
    public void Apply(DmxPlayerTaskDto task)
    {
        _applying = true;
        try
        {
            Name = task.Name;
            Level = task.Level;
            IsLooped = task.ActionType == 1;
        }
        finally
        {
            _applying = false;
        }
    }

    [ReactiveCommand]
    private async Task SetZero() => await SendLevel(0);

    [ReactiveCommand]
    private async Task SetHundred() => await SendLevel(100);

    /// <summary>
    /// Moves the scenario to the end of another group; the controller takes it only while it is off.
    /// </summary>
    [ReactiveCommand]
    private async Task MoveToGroup(GroupViewModel target)
    {
        if (_service != null)
            await _service.ScenarioMoveTo(GroupId, Order, target.Id);
    }

    private async Task SendLevel(int level)
    {
        if (_service != null)
            await _service.Update(new DmxPlayerTaskDto { Name = Name, Level = level, GroupId = GroupId, Idx = Order });
    }
}
