/*
 * Builds the screen state for one opened controller service from a ControlXService, its descriptor
 * and the login options. The constructor first subscribes to the service and client events through
 * UiEvents.OnUi, so each handler runs on the UI thread. It then reads the service's current
 * values, builds and activates the sections from the factory, and selects the first one. A
 * one-second timer and the heartbeat handler both recompute whether the session counts as active.
 * Every subscription goes into one CompositeDisposable, which Leave disposes before it deactivates
 * the sections and stops the service.
 */
using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Factories;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Service.Interfaces;
using Talneto.ControlX.UIClient.ViewModels.Entities;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The screen of one opened controller service: its sections, the player and scheduler switches
/// and the status bar. Service events arrive on MQTT threads and are applied on the UI thread.
/// </summary>
public partial class MainServiceViewModel : ViewModelBase
{
    /// <summary>
    /// The controller sends a heartbeat every 2 s; without one for this long it counts as gone.
    /// </summary>
    private static readonly TimeSpan HealthTimeout = TimeSpan.FromSeconds(10);

    /// <summary>
    /// The service whose events feed this screen and which the commands and Leave call.
    /// </summary>
    private readonly ControlXService _service;
    /// <summary>
    /// Holds every subscription made in the constructor; it is disposed once, in Leave, so that no
    /// handler runs after the screen is left.
    /// </summary>
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Local time of the last heartbeat. It starts as the descriptor's LastTime, is set to
    /// DateTimeOffset.Now on each StateHealthChanged, and UpdateSession compares it against
    /// HealthTimeout.
    /// </summary>
    private DateTimeOffset _lastHealth;
    /// <summary>
    /// Backing field of SelectedSection, kept by hand so that the setter can close the old section
    /// and open the new one.
    /// </summary>
    private ServiceSection? _selectedSection;

    [Reactive] private string _title = string.Empty;
    [Reactive] private string _serviceName = string.Empty;
    [Reactive] private bool _isConnected;
    [Reactive] private bool _isInActiveSession;
    [Reactive] private bool _isBusy;
    [Reactive] private bool _isSectionBusy;
    [Reactive] private bool _isMultiplayerEnabled;
    [Reactive] private bool _isSchedulerEnabled;
    [Reactive] private string _version = string.Empty;
    [Reactive] private int _availableUniverseCount;
    [Reactive] private string _memoryUsage = string.Empty;
    [Reactive] private string _currentTimeText = string.Empty;
    [Reactive] private string _lastErrorText = string.Empty;

    public MainServiceViewModel(ControlXService service, ControlXServiceDescriptor descriptor, IClientService clientService,
        LoginOptions login, ServiceSectionFactory sectionFactory)
    {
        _service = service;
        ServiceUrl = login.Protocol switch
        {
            MqttProtocols.Ws => $"ws://{login.Host}:{login.Port}/{login.Basepath}",
            MqttProtocols.Mqtts => $"mqtts://{login.Host}:{login.Port}",
            _ => $"mqtt://{login.Host}:{login.Port}",
        };
        UserEmail = login.Username;

        // The heartbeat's own timestamp only feeds the clock text. Freshness uses the local time
        // of receipt, so a skewed controller clock does not change whether the session counts as
        // active.
        UiEvents.OnUi<StateHealthEventArgs>(h => service.StateHealthChanged += h, h => service.StateHealthChanged -= h, e =>
        {
            _lastHealth = DateTimeOffset.Now;
            OnHealth(e.LastTime);
            UpdateSession();
        }).DisposeWith(_subscriptions);
        UiEvents.OnUi<bool>(h => clientService.ConnectedChanged += h, h => clientService.ConnectedChanged -= h, connected =>
        {
            IsConnected = connected;
            UpdateSession();
        }).DisposeWith(_subscriptions);
        UiEvents.OnUi<string>(h => service.ServiceNameChanged += h, h => service.ServiceNameChanged -= h, name =>
        {
            ServiceName = name;
            // The title keeps the selected section's header when a section is selected; the
            // service name shows only when none is.
            Title = SelectedSection?.Header ?? ServiceName;
        }).DisposeWith(_subscriptions);
        UiEvents.OnUi<string>(h => service.VersionChanged += h, h => service.VersionChanged -= h, version => Version = version).DisposeWith(_subscriptions);
        UiEvents.OnUi<DmxPlayerState>(h => service.MultiplayerStateChanged += h, h => service.MultiplayerStateChanged -= h, OnMultiplayerStateChanged).DisposeWith(_subscriptions);
        UiEvents.OnUi<bool>(h => service.SchedulerStateChanged += h, h => service.SchedulerStateChanged -= h, state => IsSchedulerEnabled = state).DisposeWith(_subscriptions);
        UiEvents.OnUi<bool>(h => service.BusyStateChanged += h, h => service.BusyStateChanged -= h, OnBusyStateChanged).DisposeWith(_subscriptions);
        UiEvents.OnUi<HardwareInfoDto>(h => service.HardwareInfoChanged += h, h => service.HardwareInfoChanged -= h, OnHardwareInfoChanged).DisposeWith(_subscriptions);
        UiEvents.OnUi<HistoryMessageDto>(h => service.HistoryLastMessageReceived += h, h => service.HistoryLastMessageReceived -= h, OnHistoryLastMessage).DisposeWith(_subscriptions);
        // The event arguments are ignored and the count is read from the service's current list.
        UiEvents.OnUi<CollectionChangedEventArgs<Data.ProjectDto.UniverseDto>>(h => service.UniversesChanged += h, h => service.UniversesChanged -= h,
            _ => AvailableUniverseCount = service.Universes.Count).DisposeWith(_subscriptions);

        // Group and action changes come in bursts; the overview is rebuilt once per burst.
        Observable.Merge(
                Observable.FromEventPattern<CollectionChangedEventArgs<Data.MultiplayerDto.DmxGroupDto>>(
                    h => service.GroupsV2Changed += h, h => service.GroupsV2Changed -= h).Select(_ => true),
                Observable.FromEventPattern<CollectionChangedEventArgs<Common.MultiplayerDto.DmxPlayerTaskDto>>(
                    h => service.ActionsChanged += h, h => service.ActionsChanged -= h).Select(_ => true))
            .Throttle(TimeSpan.FromMilliseconds(200))
            .OnUi(_ => RefreshGroups())
            .DisposeWith(_subscriptions);

        // Without heartbeats nothing else would notice that the controller is gone.
        Observable.Interval(TimeSpan.FromSeconds(1))
            .OnUi(_ => UpdateSession())
            .DisposeWith(_subscriptions);

        // Values that arrived while the service started are read after subscribing, so none falls
        // between the two; the events bring the rest.
        ServiceName = service.ServiceName ?? descriptor.ServiceName ?? descriptor.Name;
        Version = service.VersionControlX ?? descriptor.VersionControlX ?? string.Empty;
        IsConnected = clientService.IsConnected;
        OnMultiplayerStateChanged(service.MultiplayerState);
        IsSchedulerEnabled = service.SchedulerState;
        OnBusyStateChanged(service.BusyState);
        AvailableUniverseCount = service.Universes.Count;
        OnHardwareInfoChanged(service.HardwareInfo);
        // Only the newest history message is shown; an empty history gives null and so an empty
        // text.
        OnHistoryLastMessage(service.HistoryMessages.LastOrDefault());
        // Seeds both the clock text and the freshness baseline from the descriptor. A descriptor
        // last seen more than 10 s ago therefore starts the session as inactive until a heartbeat
        // arrives.
        OnHealth(descriptor.LastTime);
        _lastHealth = descriptor.LastTime;
        RefreshGroups();

        // One section per factory name, in the factory's order. Every section is activated here,
        // but only the selected one is opened.
        Sections = new ObservableCollection<ServiceSection>(sectionFactory.Names.Select(sectionFactory.Create));
        foreach (var section in Sections)
            section.Activate();
        // The setter has no old section to close here and opens the first one. With no sections,
        // the selection stays null and the title falls back to the service name.
        SelectedSection = Sections.FirstOrDefault();
        // The title follows the selected section's header, which follows the language; the
        // subscription sets it at once.
        this.WhenAnyValue(viewModel => viewModel.SelectedSection!.Header).Subscribe(header => Title = header).DisposeWith(_subscriptions);
        // Computes the session state now instead of waiting up to a second for the timer.
        UpdateSession();
    }

    public string ServiceUrl { get; }

    public string UserEmail { get; }

    public ObservableCollection<ServiceSection> Sections { get; }

    /// <summary>
    /// The groups and their scenarios, shown in the info flyout when the section has no menu.
    /// </summary>
    public ObservableCollection<GroupViewModel> Groups { get; } = new();

    /// <summary>
    /// Changing the section closes the old one and opens the new one.
    /// </summary>
    public ServiceSection? SelectedSection
    {
        get => _selectedSection;
        set
        {
            // Selecting the current section again does nothing, so that section is not closed and
            // reopened.
            if (_selectedSection == value)
                return;
            // The old section closes before the change is raised and the new one opens, so two
            // sections are never open at once.
            _selectedSection?.Close();
            this.RaiseAndSetIfChanged(ref _selectedSection, value);
            value?.Open();
            Title = value?.Header ?? ServiceName;
        }
    }

    /// <summary>
    /// The parameter is the switch's new state.
    /// </summary>
    [ReactiveCommand]
    private async Task ToggleMultiplayer(bool? isOn) =>
        await _service.SetMultiplayerState((int)(isOn == true ? DmxPlayerState.Playing : DmxPlayerState.Stopped));

    /// <summary>
    /// A null parameter counts as off, as in ToggleMultiplayer. The command does not set
    /// IsSchedulerEnabled itself; that value comes back through SchedulerStateChanged.
    /// </summary>
    [ReactiveCommand]
    private async Task ToggleScheduler(bool? isOn) => await _service.SetSchedulerState(isOn == true);

    /// <summary>
    /// Leaving the screen: the sections and the service stop listening.
    /// </summary>
    public async Task Leave()
    {
        // Disposing first stops the timer and every event handler, so no update reaches a screen
        // that is being torn down.
        _subscriptions.Dispose();
        // Going through the setter closes the open section before the sections are deactivated.
        SelectedSection = null;
        foreach (var section in Sections)
            section.Deactivate();
        // The service is stopped last, when no handler of this screen can run any more.
        await _service.Stop();
    }

    /// <summary>
    /// Any state other than Stopped, such as Playing, shows the multiplayer switch as on.
    /// </summary>
    private void OnMultiplayerStateChanged(DmxPlayerState state) => IsMultiplayerEnabled = state != DmxPlayerState.Stopped;

    private void OnBusyStateChanged(bool isBusy)
    {
        // Both flags follow the one busy state from the service.
        IsBusy = isBusy;
        IsSectionBusy = isBusy;
    }

    /// <summary>
    /// With no hardware info yet, the memory text is empty.
    /// </summary>
    private void OnHardwareInfoChanged(HardwareInfoDto? hardwareInfo) => MemoryUsage = hardwareInfo?.SystemInfo ?? string.Empty;

    /// <summary>
    /// Shows the message's type and text joined by a colon, or nothing when there is no message.
    /// </summary>
    private void OnHistoryLastMessage(HistoryMessageDto? message) =>
        LastErrorText = message == null ? string.Empty : $"{message.Type}: {message.Message}";

    /// <summary>
    /// MinValue stands for "no time known" and shows as empty; any other time shows only its clock
    /// part, as hours, minutes and seconds.
    /// </summary>
    private void OnHealth(DateTimeOffset time) =>
        CurrentTimeText = time == DateTimeOffset.MinValue ? string.Empty : time.ToString("HH:mm:ss");

    /// <summary>
    /// Active needs both a connection and a heartbeat less than 10 s old. Connected with the last
    /// heartbeat 9 s ago gives true; exactly 10 s gives false, because the comparison is strict.
    /// </summary>
    private void UpdateSession() => IsInActiveSession = IsConnected && DateTimeOffset.Now - _lastHealth < HealthTimeout;

    private void RefreshGroups()
    {
        // Rebuilds the whole list on every call. Groups are sorted by Id and numbered from 1 in
        // that order, so the number is a position and not the Id: Ids 5 and 2 give group 2 number
        // 1 and group 5 number 2.
        Groups.Clear();
        foreach (var (group, index) in _service.GroupsV2.OrderBy(group => group.Id).Select((group, index) => (group, index)))
            Groups.Add(new GroupViewModel(group, index + 1, _service));
    }
}
