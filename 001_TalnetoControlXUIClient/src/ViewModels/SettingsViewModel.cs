/*
 * Backs the settings page: it mirrors the ControlX service's Art-Net flags, network address,
 * license, hardware, timeout, part size, health and name values into reactive properties, and
 * sends user edits back through the service's setters. Service events update the properties
 * through the handlers, each of which first offers itself to UiEvents.PostedToUi and only
 * continues in place when that returns false. The two Art-Net flags are pushed to the service as
 * soon as they change. The address, timeout, part size and service name wait for their apply
 * commands, which are enabled by observables built in the constructor. Deactivate detaches every
 * handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using Avalonia.Threading;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Utils;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ReactiveUI.Validation.Extensions;

namespace Talneto.ControlX.UIClient.ViewModels;

public partial class SettingsViewModel: ServiceSection
{
    private readonly ControlXService _controlXService;
    private readonly SnackbarService _snackbarService;
    private readonly IUpdateChecker _updateChecker;

    protected override string _headerKey { get; set; } = "Settings";  
    
    [Reactive] private string _text = "Settings page";
    [Reactive] private bool _useWirenBoardMirroring = false;
    [Reactive] private bool _artNetUseSync;
    [Reactive] private bool _artNetUseBroadcast;
    /// <summary>
    /// The address currently used for Art-Net. It is the matching entry of AvailableIps when there
    /// is one, otherwise a CreateEmpty entry in which only Address is meaningful.
    /// </summary>
    [Reactive] private LanInfoDto _artNetIpAddress = default!;
    [Reactive] private List<LanInfoDto> _availableIps = new List<LanInfoDto>();
    /// <summary>
    /// The address picked on the page. ApplySettings sends it, and it is compared with
    /// ArtNetIpAddress to decide whether there is anything to apply.
    /// </summary>
    [Reactive] private LanInfoDto _selectedLanInfo = null!;
    [Reactive] private LicenseInfoDto _licenseInfo = null!;
    [Reactive] private string _systemInfo = string.Empty;
    /// <summary>
    /// Kept as text so the edit box can hold any input; it is parsed to an int only when validating
    /// and applying.
    /// </summary>
    [Reactive] private string _timeout = null!;
    [Reactive] private int? _partSize;
    /// <summary>
    /// Choices for PartSize, filled in the constructor with powers of two.
    /// </summary>
    [Reactive] private List<int> _sizes = null!;
    [Reactive] private TimeSpan? _uptime;
    [Reactive] private DateTimeOffset? _startAt;
    [Reactive] private string _editServiceName = null!;
    [Reactive] private string _serviceName;
    
    /// <summary>
    /// These observables are the CanExecute and validation sources for the apply commands.
    /// </summary>
    [Reactive] private IObservable<bool> _isDirtySettings = null!;
    [Reactive] private IObservable<bool> _isTimeoutCorrect = null!;
    [Reactive] private IObservable<bool> _isServiceNameCorrect = null!;

    [Reactive] private bool _isUpdateAvailable = false;
    [Reactive] private string _availableVersion = null!;
    
    public SettingsViewModel(ControlXService controlXService, SnackbarService snackbarService, IUpdateChecker updateChecker)
    {
        _controlXService = controlXService;
        _snackbarService = snackbarService;
        _updateChecker = updateChecker;
        _controlXService.UseArtNetSyncChanged += OnUseArtNetSyncChanged;
        _controlXService.UseArtNetBroadcastChanged += OnUseArtNetBroadcastChanged;
        _controlXService.ArtNetIpAddressChanged += OnArtNetIpAddressChanged;
        _controlXService.AvailableIpChanged += OnAvailableIpChanged;
        _controlXService.LicenseInfoChanged += OnLicenseInfoChanged;
        _controlXService.HardwareInfoChanged += OnHardwareInfoChanged;
        _controlXService.TimeoutChanged += OnTimeoutChanged;
        _controlXService.PartSizeChanged += OnPartSizeChanged;
        _controlXService.StateHealthChanged += OnHealthChanged;
        _controlXService.ServiceNameChanged += OnServiceNameChanged;
        
        ArtNetUseSync = _controlXService.UseArtNetSync;
        ArtNetUseBroadcast = _controlXService.UseArtNetBroadcast;
        // AvailableIps is filled before ArtNetIpAddress is resolved, because GetFromAvailable
        // searches that list. A null list from the service becomes an empty one.
        AvailableIps = (_controlXService.AvailableIp ?? new List<LanInfoDto>()).ToList();
        string artNetIpAddress = _controlXService.ArtNetIpAddress;
        ArtNetIpAddress = GetFromAvailable(artNetIpAddress) ?? CreateEmpty(artNetIpAddress);
        LicenseInfo = _controlXService.LicenseInfo;
        SystemInfo = _controlXService.HardwareInfo?.SystemInfo ?? string.Empty;

        PartSize = _controlXService.PartSize;
        Timeout =  _controlXService.Timeout.ToString();
        ServiceName = _controlXService.ServiceName;
        // The edit box starts equal to the stored name, so ApplyServiceName starts disabled.
        EditServiceName = ServiceName;

        _sizes = new List<int>();
        // Exponents 10 to 23 inclusive give fourteen sizes, from 2^10 = 1024 up to 2^23 = 8388608.
        for (int i = 10; i < 24; i++)
        {
            _sizes.Add((int)Math.Pow(2,i));
        }
        
        // Runs after ArtNetIpAddress and AvailableIps are set, because it looks up the former in
        // the latter.
        SetSelected();
        
        // WhenAnyValue emits the current value on subscription, so the value just read from the
        // service is sent back once. Every later change is sent too, including ones set by
        // OnUseArtNetSyncChanged, and failures from the call are swallowed.
        this.WhenAnyValue(viewModel => viewModel.ArtNetUseSync)
            .Do(async sync =>
            {
                try { await _controlXService.SetArtNetSync(sync); }
                catch (Exception) { /* ignored */ }
            })
            .Subscribe();

        this.WhenAnyValue(viewModel => viewModel.ArtNetUseBroadcast)
            .Do(async broadcast =>
            {
                try { await _controlXService.SetArtNetBroadcast(broadcast); }
                catch (Exception) { /* ignored */ }
            })
            .Subscribe();
        
        // True only when a LAN entry is selected and its Address differs from the current Art-Net
        // address; selecting the entry that is already in use gives false. Results are delivered
        // through Avalonia's synchronization context.
        _isDirtySettings = this.WhenAnyValue(
            viewModel => viewModel.ArtNetIpAddress,
            viewModel => viewModel.SelectedLanInfo,
            (ipAddr, selected) => selected != null && ipAddr.Address != selected.Address)
            .ObserveOn(new AvaloniaSynchronizationContext());

        // Accepts whole numbers from 1 to 9: "5" passes, while "0", "10", "" and "abc" fail.
        _isTimeoutCorrect = this.WhenAnyValue(
            viewModel => viewModel.Timeout,
            timeout => !string.IsNullOrEmpty(timeout) && int.TryParse(timeout, out int time) && time > 0 && time < 10);

        // The name must be non-empty and differ from the last name the service reported; it is
        // re-checked when either changes.
        _isServiceNameCorrect = this.WhenAnyValue(
            viewModel => viewModel.EditServiceName,
            viewModel => viewModel.ServiceName,
            (name, serviceName) => !string.IsNullOrEmpty(name) && !name.Equals(serviceName));

        _isServiceNameCorrect.Subscribe();

        // Attaches the "invalid timeout" message to Timeout whenever that observable yields false.
        this.ValidationRule(
            viewModel => viewModel.Timeout,
            _isTimeoutCorrect,
            "invalid timeout");
        
        // Exceptions thrown by CheckUpdates, such as a failing CheckForUpdatesAsync, arrive here
        // and show a localized error in the snackbar.
        CheckUpdatesCommand.ThrownExceptions
            .Do(_ =>
            {
                _snackbarService.Post(LocalizationManager.Localizer["CheckUpdateError"]);
            })
            .Subscribe();
    }

    private void OnHealthChanged(object? sender, StateHealthEventArgs e)
    {
        // When PostedToUi returns true, the handler stops here and the same call is passed on as a
        // callback. The rest of the body therefore runs only on that re-run or when PostedToUi
        // returns false, and every handler below follows this pattern.
        if (UiEvents.PostedToUi(() => OnHealthChanged(sender, e))) return;
        // Uptime is the health event's LastTime minus the service start time; a LastTime 90
        // minutes after StartAt gives 01:30:00. Without a start time, both values keep their
        // previous state.
        if (_controlXService.StartAt != null)
        {
            DateTimeOffset timeUp = e.LastTime;
            Uptime = timeUp.Subtract(_controlXService.StartAt.Value);
            StartAt = _controlXService.StartAt;
        }
    }
    private void OnServiceNameChanged(object? sender, string e)
    {
        if (UiEvents.PostedToUi(() => OnServiceNameChanged(sender, e))) return;
        // ServiceName is updated together with the edit field, so after a rename the edit box
        // equals the stored name and ApplyServiceName becomes disabled again.
        EditServiceName = ServiceName = e;
    }
    
    private void OnUseArtNetBroadcastChanged(object? sender, bool e)
    {
        if (UiEvents.PostedToUi(() => OnUseArtNetBroadcastChanged(sender, e))) return;
        ArtNetUseBroadcast = e;
    }
    
    private void OnUseArtNetSyncChanged(object? sender, bool e)
    {
        if (UiEvents.PostedToUi(() => OnUseArtNetSyncChanged(sender, e))) return;
        ArtNetUseSync = e;
    }
    
    private void OnTimeoutChanged(object? sender, int? e)
    {
        if (UiEvents.PostedToUi(() => OnTimeoutChanged(sender, e))) return;
        // A null timeout clears the text box, which then fails the timeout check and disables
        // ApplyPartsizeTimeout.
        Timeout = e?.ToString() ?? string.Empty;
    }
    
    private void OnPartSizeChanged(object? sender, int? e)
    {
        if (UiEvents.PostedToUi(() => OnPartSizeChanged(sender, e))) return;
        PartSize = e;
    }

    private void OnArtNetIpAddressChanged(object? sender, string e)
    {
        if (UiEvents.PostedToUi(() => OnArtNetIpAddressChanged(sender, e))) return;
        // Same lookup as in the constructor, so an address that is not in the list still yields an
        // entry carrying that address.
        ArtNetIpAddress = GetFromAvailable(e) ?? CreateEmpty(e);
    }
    
    private void OnAvailableIpChanged(object? sender, List<LanInfoDto> e)
    {
        if (UiEvents.PostedToUi(() => OnAvailableIpChanged(sender, e))) return;
        // The list is copied, and the current Art-Net address is looked up again so it points at
        // the matching entry of the new list or falls back to CreateEmpty.
        AvailableIps = e.ToList();
        ArtNetIpAddress = GetFromAvailable(ArtNetIpAddress?.Address ?? string.Empty) 
                          ?? CreateEmpty(ArtNetIpAddress?.Address ?? string.Empty);
    }

    private void OnLicenseInfoChanged(object? sender, LicenseInfoDto licenseInfo)
    {
        if (UiEvents.PostedToUi(() => OnLicenseInfoChanged(sender, licenseInfo))) return;
        LicenseInfo = licenseInfo;
    }

    private void OnHardwareInfoChanged(object? sender, HardwareInfoDto? hardwareInfo)
    {
        if (UiEvents.PostedToUi(() => OnHardwareInfoChanged(sender, hardwareInfo))) return;
        SystemInfo = hardwareInfo?.SystemInfo ?? string.Empty;
    }

    /// <summary>
    /// Interactions answered by whichever handler is registered for them; UpdateDialog and
    /// SelectIpDialog are awaited by the commands below.
    /// </summary>
    public Interaction<ConfirmRemoveViewModel, bool> ConfirmRemove { get; } = new ();
    public Interaction<IUpdateChecker, bool> UpdateDialog { get; } = new ();
    public Interaction<SelectIpDialogParam, LanInfoDto> SelectIpDialog { get; } = new ();
    
    [ReactiveCommand]
    private async Task CheckUpdates()
    {
        // An empty or null version means no update. The flag is cleared first so a previous
        // positive result does not linger.
        string version = await _updateChecker.CheckForUpdatesAsync();
        IsUpdateAvailable = false;
        if (!string.IsNullOrEmpty(version))
        {
            IsUpdateAvailable = true;
            AvailableVersion = string.Format(LocalizationManager.Localizer["AvailableVersion"], version);
        }
        else
        {
            AvailableVersion = LocalizationManager.Localizer["NoAvailableVersion"];
        }
    }
    
    [ReactiveCommand]
    private async Task DownloadUpdates()
    {
        // Whatever the dialog returns, the update flag and text are cleared; only a false result
        // posts the error message.
        bool result = await UpdateDialog.Handle(_updateChecker);
        IsUpdateAvailable = false;
        AvailableVersion = string.Empty;
        if (!result)
        {
            _snackbarService.Post(LocalizationManager.Localizer["UpdatesErrors"]);
        }
    }
    
    [ReactiveCommand]
    private async Task SelectIpAddress()
    {
        LanInfoDto selected = await SelectIpDialog.Handle(
            new SelectIpDialogParam(_controlXService, AvailableIps));
        // A null result sends nothing. ArtNetIpAddress is not set here; it only changes through
        // OnArtNetIpAddressChanged.
        if (selected != null)
        {
            await _controlXService.SetIpAddress(selected.Address);
        }
    }
    
    [ReactiveCommand(CanExecute = nameof(_isDirtySettings))]
    private async Task ApplySettings()
    {
        if (SelectedLanInfo != null)
        {
            await _controlXService.SetIpAddress(SelectedLanInfo.Address);
        }
    }
    
    [ReactiveCommand(CanExecute = nameof(_isTimeoutCorrect))]
    private async Task ApplyPartsizeTimeout()
    {
        // Timeout is sent before part size. Each is sent only when it parses or has a value, so an
        // unset PartSize still lets the timeout be applied.
        if (Timeout != null && int.TryParse(Timeout, out int timeout))
        {
            await _controlXService.SetTimeout(timeout);
        }

        if (PartSize.HasValue)
        {
            await _controlXService.SetPartSize(PartSize.Value);
        }
    }
    
    [ReactiveCommand(CanExecute = nameof(IsServiceNameCorrect))]
    private async Task ApplyServiceName()
    {
        // ServiceName is not changed here; it and the edit field follow the name the service
        // reports through OnServiceNameChanged.
        await _controlXService.SetServiceName(EditServiceName);
    }

    private LanInfoDto? GetFromAvailable(string address)
    {
        // Matches Address by exact string equality and returns the first match, or null when there
        // is none.
        return AvailableIps.FirstOrDefault(d => d.Address == address);
    }
    
    private static LanInfoDto CreateEmpty(string address)
    {
        // Builds an entry that carries only the given address, with empty text fields, Unknown
        // interface type, Down status, zero and false, so an address missing from AvailableIps can
        // still be shown.
        return new LanInfoDto(address, string.Empty, string.Empty, 
            System.Net.NetworkInformation.NetworkInterfaceType.Unknown,
            System.Net.NetworkInformation.OperationalStatus.Down, 0, false);
    }
    
    private void SetSelected()
    {
        // Keeps an existing selection and does nothing on an empty list. If the Art-Net address is
        // not in the list, SelectedLanInfo stays null and ApplySettings remains disabled.
        if (SelectedLanInfo != null || AvailableIps.Count ==0) return;
        SelectedLanInfo = GetFromAvailable(ArtNetIpAddress.Address);
    }
    
    public override void Deactivate()
    {
        // Detaches the same handlers the constructor attached, so the service stops calling into
        // this view model, before the base deactivation runs.
        _controlXService.UseArtNetSyncChanged -= OnUseArtNetSyncChanged;
        _controlXService.UseArtNetBroadcastChanged -= OnUseArtNetBroadcastChanged;
        _controlXService.ArtNetIpAddressChanged -= OnArtNetIpAddressChanged;
        _controlXService.AvailableIpChanged -= OnAvailableIpChanged;
        _controlXService.LicenseInfoChanged -= OnLicenseInfoChanged;
        _controlXService.HardwareInfoChanged -= OnHardwareInfoChanged;
        _controlXService.TimeoutChanged -= OnTimeoutChanged;
        _controlXService.PartSizeChanged -= OnPartSizeChanged;
        _controlXService.StateHealthChanged -= OnHealthChanged;
        _controlXService.ServiceNameChanged -= OnServiceNameChanged;
        base.Deactivate();
    }
}
