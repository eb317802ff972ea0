using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// The service mode: the user picks the target universes and one task; while the section is open
/// the task's frame drives the DMX output of those universes and the echo shows in its cells.
/// Closing the section stops the task and sends nothing more.
/// </summary>
public partial class ServiceModeSectionViewModel : ServiceSection
{
    private readonly ControlXService _service;
    private readonly ServiceModeUniverse _serviceModeUniverse;
    private readonly CompositeDisposable _subscriptions = new();
    private ServiceTaskViewModel _currentTask;

    protected override string _headerKey { get; set; } = "ServiceMode";

    public ServiceModeSectionViewModel(ControlXService service)
    {
        _service = service;
        _serviceModeUniverse = new ServiceModeUniverse(service);
        Tasks =
        [
            new OverflowTask(_serviceModeUniverse),
            new RunningFireSettingsViewModel(_serviceModeUniverse),
            new ByChannelTask(_serviceModeUniverse),
            new ByAddressTask(_serviceModeUniverse),
            new ListSelectionSettingsViewModel(_serviceModeUniverse),
        ];
        _currentTask = Tasks[0];

        UiEvents.OnUi<CollectionChangedEventArgs<UniverseDto>>(
                handler => service.UniversesChanged += handler,
                handler => service.UniversesChanged -= handler,
                _ => RefreshUniverses())
            .DisposeWith(_subscriptions);
        RefreshUniverses();
    }

    public IReadOnlyList<ServiceTaskViewModel> Tasks { get; }

    /// <summary>
    /// The task headers follow the language with the section's. They change after the switch's layout pass: changed
    /// within it, the tab strip is measured again inside its resized parent, which does not arrange it again, so the
    /// tabs kept their old widths.
    /// </summary>
    protected override void OnLanguageChanged()
    {
        base.OnLanguageChanged();
        if (Tasks == null) // the base constructor runs this before Tasks is set
            return;
        Dispatcher.UIThread.Post(() =>
        {
            foreach (var task in Tasks)
                task.RaisePropertyChanged(nameof(ServiceTaskViewModel.Header));
        }, DispatcherPriority.Background);
    }

    /// <summary>The project's universes, each ticked when the frame goes to it.</summary>
    public ObservableCollection<TargetUniverseItem> TargetUniverses { get; } = new();

    /// <summary>Switching stops the old task; while open, the new one sends its frame at once.</summary>
    public ServiceTaskViewModel CurrentTask
    {
        get => _currentTask;
        set
        {
            if (_currentTask == value)
                return;
            _currentTask.Stop();
            this.RaiseAndSetIfChanged(ref _currentTask, value);
            if (IsActive)
            {
                _serviceModeUniverse.Task = value;
                _serviceModeUniverse.Update();
            }
        }
    }

    public override void Open()
    {
        base.Open();
        _serviceModeUniverse.Task = CurrentTask;
        _serviceModeUniverse.Update();
    }

    public override void Close()
    {
        CurrentTask.Stop();
        _serviceModeUniverse.Task = null;
        base.Close();
    }

    public override void Deactivate()
    {
        CurrentTask.Stop();
        _serviceModeUniverse.Task = null;
        _subscriptions.Dispose();
        _serviceModeUniverse.Dispose();
        base.Deactivate();
    }

    private void RefreshUniverses()
    {
        var selected = _serviceModeUniverse.Universes.ToHashSet();
        TargetUniverses.Clear();
        foreach (var universe in _service.Universes.OrderBy(universe => universe.UId))
        {
            var item = new TargetUniverseItem { Id = universe.UId, IsSelected = selected.Contains(universe.UId) };
            item.WhenAnyValue(target => target.IsSelected).Skip(1).Subscribe(_ => OnTargetsChanged());
            TargetUniverses.Add(item);
        }

        OnTargetsChanged();
    }

    private void OnTargetsChanged()
    {
        _serviceModeUniverse.Universes.Clear();
        _serviceModeUniverse.Universes.AddRange(TargetUniverses.Where(item => item.IsSelected).Select(item => item.Id));
        _serviceModeUniverse.Update();
    }
}

public partial class TargetUniverseItem : ViewModelBase
{
    [Reactive] private ushort _id;
    [Reactive] private bool _isSelected;
}
