/*
 * Each time the view activates, it registers a handler for each of the view model's two
 * interactions, and it disposes them on deactivation. Each handler shows a dialog view model on
 * the "MainDialogHost" host and turns the dialog's untyped result into the interaction's output.
 */
using DialogHostAvalonia;
using ReactiveUI;
using ReactiveUI.Avalonia;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Utils;

namespace Talneto.ControlX.UIClient.Views.Sections;

/// <summary>
/// The Settings section. While shown it answers the view model's UpdateDialog and SelectIpDialog
/// interactions with dialogs on "MainDialogHost".
/// </summary>
public partial class SettingsView : ReactiveUserControl<SettingsViewModel>
{
    public SettingsView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // If no view model is set at activation, nothing is registered for that activation.
            if (ViewModel != null)
            {
                d(ViewModel.UpdateDialog.RegisterHandler(UpdateDialogHandler));
                d(ViewModel.SelectIpDialog.RegisterHandler(SelectIpDialogHandler));
            }
        });
    }

    private static async Task UpdateDialogHandler(IInteractionContext<IUpdateChecker, bool> context)
    {
        var result = await DialogHost.Show(new UpdateDialogViewModel(context.Input), "MainDialogHost");
        // Any result other than a boxed true answers false, including null from closing the dialog
        // without a result.
        context.SetOutput(result is bool b && b);
    }

    private static async Task SelectIpDialogHandler(IInteractionContext<SelectIpDialogParam, LanInfoDto> context)
    {
        var result = await DialogHost.Show(new SelectIpDialogViewModel(context.Input), "MainDialogHost");
        // A result that is not a LanInfoDto, such as null from a dismissed dialog, reaches the
        // caller as null despite the non-nullable output type.
        context.SetOutput((result as LanInfoDto)!);
    }
}
