/*
 * Shows the view model's remove confirmation in the dialog host named MainDialogHost and answers
 * true only when the dialog returns "ok" in any letter case.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using ReactiveUI;
using ReactiveUI.Avalonia;
using DialogHostAvalonia;

namespace Talneto.ControlX.UIClient.Views;

using System.Reactive.Disposables;

/// <summary>
/// Interaction logic for DeviceView.axaml
/// </summary>
public partial class DeviceView : ReactiveUserControl<DeviceViewModel>
{
    public DeviceView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            if (ViewModel != null)
            {
                // Disposing through d unregisters the handler on deactivation; a null ViewModel at
                // activation leaves it unregistered.
                d(ViewModel.ConfirmRemove.RegisterHandler(ConfirmRemoveHandler));
            }
        });
    }

    private async Task ConfirmRemoveHandler(IInteractionContext<ConfirmRemoveViewModel, bool> context)
    {
        var result = await DialogHost.Show(context.Input, "MainDialogHost");
        // Any non-string result counts as false.
        context.SetOutput(result is string str && str.ToLower() == "ok");
    }
}
