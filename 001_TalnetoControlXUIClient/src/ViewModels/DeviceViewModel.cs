/*
 * Wraps one device record for editing. Update copies a DeviceDto into reactive properties and
 * per-universe PortViewModels. Each accept command writes an edited field back into its saved
 * property, then UpdateCore sends the whole record to ControlXService. The address is edited
 * through EditIpAddress under two validation rules whose combined result enables AcceptEdit.
 * Cancel commands copy the saved value back, and deletion first asks the view through
 * ConfirmRemove.
 */
using System;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using ReactiveUI.Validation.Extensions;

namespace Talneto.ControlX.UIClient.ViewModels;

public partial class DeviceViewModel : ViewModelBase
{
    private readonly ControlXService _controlXService;
    private readonly DevicesSectionViewModel _devicesSectionViewModel;
    private readonly SnackbarService _snackbarService;
    public Interaction<ConfirmRemoveViewModel, bool> ConfirmRemove { get; } = new();
    [Reactive] public partial int Id { get; set; }
    [Reactive] public partial string Name { get; set; } = string.Empty;
    [Reactive] public partial string IpAddress { get; set; } = string.Empty;
    [Reactive] public partial string EditIpAddress { get; set; } = string.Empty;
    [Reactive] public partial PortViewModel[] Universes { get; set; } = [];

    public DeviceViewModel(DeviceDto deviceDto, ControlXService controlXService,
        DevicesSectionViewModel devicesSectionViewModel, SnackbarService snackbarService)
    {
        _controlXService = controlXService;
        _devicesSectionViewModel = devicesSectionViewModel;
        _snackbarService = snackbarService;
        Update(deviceDto);

        {
            // Both rules re-run on every change to EditIpAddress, so the command's enabled state
            // follows each keystroke.
            var correctIpRule = this
                .WhenAnyValue(viewModel => viewModel.EditIpAddress)
                .Select(IsValidIP);
            var alreadyListedRule = this
                .WhenAnyValue(viewModel => viewModel.EditIpAddress)
                .Select(IsNotListed);

            this.ValidationRule(viewModel => viewModel.EditIpAddress, correctIpRule, "Incorrect IP address");
            this.ValidationRule(viewModel => viewModel.EditIpAddress, alreadyListedRule,
                "The address is already on the list");
        }
    }

    private static bool IsValidIP(string ip) => IPAddress.TryParse(ip, out _) && ip.Split('.', StringSplitOptions.RemoveEmptyEntries).Length == 4;

    /// <summary>
    /// The device's own entry is skipped by Id, so keeping its current address is never a
    /// duplicate; comparison is against other devices' saved addresses.
    /// </summary>
    private bool IsNotListed(string ip) => _devicesSectionViewModel.Devices
        .Where(d => d.Id != Id)
        .All(d => d.IpAddress != ip);

    public void Update(DeviceDto deviceDto)
    {
        Id = deviceDto.Id;
        Name = deviceDto.Name;
        IpAddress = deviceDto.IPAddress;
        // Index is the 1-based position, so the first universe shows as 1.
        Universes = deviceDto.Universes.Select((u, i) => new PortViewModel
        {
            Index = i + 1,
            Uid = u,
            EditUid = u.ToString(),
        }).ToArray();
        // Resetting the edit field here drops any unsaved address edit when fresh data arrives.
        EditIpAddress = IpAddress;
    }


    public async Task UpdateCore()
    {
        // The DTO is built from the saved properties, not the edit fields, which is why the accept
        // commands assign those first.
        var deviceDto = new DeviceDto { Id = Id, Name = Name, IPAddress = IpAddress, Universes = Universes.Select(x => x.Uid).ToArray() };
        await _controlXService.Update(deviceDto);
    }

    // Accepting is refused while the edited address fails a validation rule.
    private IObservable<bool> IsIpValid => ValidationContext.Valid;

    [ReactiveCommand(CanExecute = nameof(IsIpValid))]
    private async Task AcceptEdit()
    {
        // An unchanged address makes no service call.
        if (IpAddress != EditIpAddress)
        {
            IpAddress = EditIpAddress;
            await UpdateCore();
        }
    }

    [ReactiveCommand]
    private void CancelEdit()
    {
        EditIpAddress = IpAddress;
    }

    [ReactiveCommand]
    private async Task AcceptEditPort(PortViewModel port)
    {
        // An empty field yields null, clearing the universe for that port.
        static int? Parse(string value) => string.IsNullOrEmpty(value)? null : int.Parse(value);
        // Text that is not a number restores the saved universe instead of failing in Parse.
        if (!string.IsNullOrEmpty(port.EditUid) && !int.TryParse(port.EditUid, out _)) { CancelEditPort(port); return; }

        var uid = Parse(port.EditUid);
        // Comparing int? values treats null and null as equal, so clearing an already empty port
        // sends nothing.
        if (uid != port.Uid)
        {
            port.Uid = uid;
            await UpdateCore();
        }
    }

    [ReactiveCommand]
    private void CancelEditPort(PortViewModel port)
    {
        port.EditUid = port.Uid.HasValue ? port.EditUid = port.Uid.Value.ToString() : string.Empty;
    }

    [ReactiveCommand]
    private async Task DeleteDevice()
    {
        // The removal goes ahead only when the interaction's handler answers true.
        if (await ConfirmRemove.Handle(new ConfirmRemoveViewModel
            {
                Message = string.Format(LocalizationManager.Localizer["RemoveDeviceConfirm"], IpAddress)
            }))
        {
            await _controlXService.DeleteDevice(Id);
            _snackbarService.Post($"Device '{IpAddress}' request to delete");
        }
    }
}
