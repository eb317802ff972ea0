/*
 * Keeps a UI-side list of device view models in step with the device service, and offers add and
 * edit commands that go through a dialog interaction. The constructor subscribes to the service's
 * change event and seeds the list from the service's current devices. It then builds a DynamicData
 * pipeline that binds a sorted read-only copy of the list on the Avalonia UI thread. Change events
 * are moved to the UI thread and matched to view models by device Id. The status text follows both
 * the device count and the current language, and Deactivate detaches both events.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;
using DynamicData;
using DynamicData.Binding;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Entities;
using Talneto.ControlX.UIClient.ViewModels.Utils;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Splat;

namespace Talneto.ControlX.UIClient.ViewModels;

public partial class DevicesSectionViewModel : ServiceSection
{
    private readonly ControlXService _controlXService;
    private readonly SnackbarService _snackbarService;
    /// <summary>
    /// The view answers this interaction with the dialog's view model, or with null when the user
    /// cancels, and the commands branch on that result.
    /// </summary>
    private Interaction<AddDeviceDialogViewModel, AddDeviceDialogViewModel> _addDialog;

    [Reactive] private ObservableCollection<DeviceViewModel> _devices = new();
    [Reactive] private ReadOnlyObservableCollection<DeviceViewModel> _dynDevices;

    [Reactive] private DevicesSortMode _sortMode;

    public Interaction<AddDeviceDialogViewModel, AddDeviceDialogViewModel> AddDialog => _addDialog;

    protected override string _headerKey { get; set; } = "Devices";

    public DevicesSectionViewModel(ControlXService controlXService, SnackbarService snackbarService)
    {
        _controlXService = controlXService;
        _snackbarService = snackbarService;
        _addDialog = new Interaction<AddDeviceDialogViewModel, AddDeviceDialogViewModel>();

        _controlXService.DevicesChanged += OnDevicesChanged;
        // Subscribing before seeding means changes raised in between are not missed, and
        // AddOrUpdate matches on Id, so a device that arrives twice is updated rather than added
        // again.
        foreach (DeviceDto device in _controlXService.Devices) AddOrUpdate(device);

        // Each SortMode change yields a new DeviceComparer, and Sort re-sorts the whole list with
        // it.
        var comparer = this.WhenAnyValue(viewModel => viewModel.SortMode).Select(mode => new DeviceComparer(mode));

        // AutoRefresh re-sorts when an item's IpAddress raises a change, ObserveOn keeps the bound
        // DynDevices changes on the UI thread, and DisposeMany disposes view models once they
        // leave the list.
        _devices.ToObservableChangeSet()
            .AsObservableList()
            .Connect()
            .AutoRefresh(x => x.IpAddress)
            .Sort(comparer)
            .ObserveOn(new AvaloniaSynchronizationContext())
            .Bind(out _dynDevices)
            .DisposeMany()
            .Subscribe();

        // WhenAnyValue emits the current count on subscription, so the status is set at once and
        // then on every add or remove.
        this.WhenAnyValue(viewModel => viewModel.Devices.Count)
            .Do(x => { UpdateStatus(); })
            .Subscribe();
        LocalizationManager.Localizer.LanguageChanged += OnLanguageChanged;
    }

    [ReactiveCommand]
    private async Task AddDevice()
    {
        // The dialog gets every current IP address and null for the device, which marks it as a
        // new one.
        AddDeviceDialogViewModel? result =
            await AddDialog.Handle(new AddDeviceDialogViewModel(Devices.Select(x => x.IpAddress), null));

        if (result is not null)
        {
            // Id 0 is sent for a new device. Each universe UID maps "5" to 5 and an empty string
            // to null. Non-numeric text makes int.Parse throw a FormatException.
            DeviceDto dto = new()
            {
                Id = 0,
                IPAddress = result.IpAddress,
                Name = result.Name,
                Universes = result.Universes.Select(x => !string.IsNullOrEmpty(x.EditUid) ? int.Parse(x.EditUid) : (int?)null)
                    .ToArray()
            };
            _snackbarService.Post($"Add device with {result.IpAddress}");
            await _controlXService.Add(dto);
        }
        else
        {
            _snackbarService.Post("Cancel add device");
        }
    }

    [ReactiveCommand]
    private async Task EditDevice(DeviceViewModel device)
    {
        // Passing the edited device lets the dialog start from its values; the address list still
        // includes that device's own IP.
        AddDeviceDialogViewModel? result =
            await AddDialog.Handle(new AddDeviceDialogViewModel(Devices.Select(x => x.IpAddress), device));

        if (result is not null)
        {
            // Keeping device.Id makes the service update the existing record instead of adding
            // one.
            DeviceDto dto = new()
            {
                Id = device.Id,
                IPAddress = result.IpAddress,
                Name = result.Name,
                Universes = result.Universes.Select(x => !string.IsNullOrEmpty(x.EditUid) ? int.Parse(x.EditUid) : (int?)null)
                    .ToArray()
            };
            _snackbarService.Post($"Edit device with {result.IpAddress}");
            await _controlXService.Update(dto);
        }
        else
        {
            _snackbarService.Post("Cancel edit device");
        }
    }


    private void OnLanguageChanged(object? sender, EventArgs e)
    {
        UpdateStatus();
    }

    private void UpdateStatus()
    {
        // The text is the localized "TotalDevices" label followed by the count, for example the
        // label and then 3.
        Status = $"{LocalizationManager.Localizer["TotalDevices"]} {Devices.Count}";
    }

    private void OnDevicesChanged(object? sender, CollectionChangedEventArgs<DeviceDto> e)
    {
        // The service raises this on its MQTT thread; the list and the bound view models change on the UI thread.
        if (UiEvents.PostedToUi(() => OnDevicesChanged(sender, e))) return;
        switch (e.Reason)
        {
            case CollectionChangedReason.Add:
            case CollectionChangedReason.Updated:
                AddOrUpdate(e.NewItem);
                break;
            case CollectionChangedReason.Removed:
                // An Id that is not in the list leaves it unchanged.
                DeviceViewModel? deviceVm = GetDevice(e.OldItem);
                if (deviceVm is not null) Devices.Remove(deviceVm);
                break;
            case CollectionChangedReason.Refresh:
                // Refresh rebuilds the list from the service's current devices rather than leaving
                // it empty.
                Devices.Clear();
                foreach (DeviceDto device in _controlXService.Devices) AddOrUpdate(device);
                break;
        }
    }

    private void AddOrUpdate(DeviceDto? dto)
    {
        // An existing view model is updated in place, so its bindings and its position handled by
        // the sort pipeline are kept.
        DeviceViewModel? deviceVm = GetDevice(dto);
        if (deviceVm is not null)
        {
            deviceVm.Update(dto);
        }
        else
        {
            deviceVm = new DeviceViewModel(dto, _controlXService, this, _snackbarService);
            Devices.Add(deviceVm);
        }
    }

    private DeviceViewModel? GetDevice(DeviceDto? dto)
    {
        try
        {
            // A null dto throws on dto.Id inside the try, and the catch turns that into null.
            return Devices.Where(x => x is not null).FirstOrDefault(x => x.Id == dto.Id);
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Removing both handlers stops service and language events from reaching this section after it
    /// is deactivated.
    /// </summary>
    public override void Deactivate()
    {
        base.Deactivate();
        _controlXService.DevicesChanged -= OnDevicesChanged;
        LocalizationManager.Localizer.LanguageChanged -= OnLanguageChanged;
    }
}
