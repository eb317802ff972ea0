/*
 * Dialog view model that lists LAN addresses for the user to choose from. The list starts as a
 * copy of the addresses passed in and is refreshed from the service each time the view activates.
 * Cancel stops the pending request through a shared token source. A localized status message
 * reports how the request ended.
 */
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Dialogs;

public partial class SelectIpDialogViewModel : ViewModelBase
{
    private readonly ControlXService _controlXService;
    /// <summary>
    /// Replaced on each GetAvailableIps run, so Cancel reaches only the most recent request.
    /// </summary>
    private CancellationTokenSource? _cancellationTokenSource;
    [Reactive] private LanInfoDto? _selectedLanInfo;
    [Reactive] private ObservableCollection<LanInfoDto>? _lanInfoCollection;
    [Reactive] private string _operationResult = string.Empty;
    
    /// <param name="param"></param>
    public SelectIpDialogViewModel(SelectIpDialogParam param)
    {
        _controlXService = param.ControlXService;
        // Shows the caller's addresses until the service answers.
        LanInfoCollection = [..param.AvailableLanInfo];
        
        this.WhenActivated(async (disposables) =>
        {
            // Shows the fail message for any exception the command reports through
            // ThrownExceptions.
            disposables(GetAvailableIpsCommand.ThrownExceptions.Subscribe(e =>
            {
                OperationResult = LocalizationManager.Localizer["DataReceiveFail"];
            }));
            // Runs the fetch again on every activation.
            await GetAvailableIpsCommand.Execute();
        });
    }

    [ReactiveCommand]
    private void Cancel()
    {
        _cancellationTokenSource?.Cancel();
    }

    /// <summary>
    /// Get Available Lan Ip Address
    /// </summary>
    [ReactiveCommand]
    private async Task GetAvailableIps()
    {
        try
        {
            // Clears the selection so no stale choice remains while waiting.
            SelectedLanInfo = null;
            _cancellationTokenSource = new CancellationTokenSource();
            var (reason, lanInfo) = await _controlXService.GetAvailableIps(_cancellationTokenSource.Token);
            // A null list from the service keeps the previous entries on screen.
            if (lanInfo is not null)
            {
                LanInfoCollection = [..lanInfo];
            }
            // Selects the first entry, or null if the list is empty.
            SelectedLanInfo = LanInfoCollection?.FirstOrDefault();
            OperationResult = reason switch
            {
                Talneto.ControlX.Common.Mqtt.MqttFileExchanger.MqttRpcResponseReason.Ok => LocalizationManager.Localizer["DataReady"],
                Talneto.ControlX.Common.Mqtt.MqttFileExchanger.MqttRpcResponseReason.Cancel => LocalizationManager.Localizer["DataCancel"],
                Talneto.ControlX.Common.Mqtt.MqttFileExchanger.MqttRpcResponseReason.Timeout => LocalizationManager.Localizer["DataTimeout"],
                _ => LocalizationManager.Localizer["DataReceiveFail"]
            };
        }
        catch (OperationCanceledException)
        {
            // Cancellation thrown as an exception only clears the selection; OperationResult keeps
            // its earlier text.
            SelectedLanInfo = null;
        }
        catch
        {
            OperationResult = LocalizationManager.Localizer["DataReceiveFail"];
        }
    }
}
