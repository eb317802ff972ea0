/*
 * Lets the user add a device through a dialog: once the view is active, the view model's AddDialog
 * requests open their input in the "MainDialogHost" dialog host and receive what the dialog closes
 * with.
 */
using Avalonia.Controls;
using DialogHostAvalonia;
using Talneto.ControlX.UIClient.ViewModels;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System.Threading.Tasks;

namespace Talneto.ControlX.UIClient.Views
{
    public partial class DevicesSectionView :
        ReactiveUserControl<DevicesSectionViewModel>
    {
        public DevicesSectionView()
        {
            InitializeComponent();

            this.WhenActivated(d =>
            {
                if (ViewModel != null)
                {
                    // Passing the registration to d removes it on deactivation, so reactivation
                    // does not stack a second handler.
                    d(ViewModel.AddDialog.RegisterHandler(AddDialogHandleAsync));
                }
            });
        }

        private async Task AddDialogHandleAsync(IInteractionContext<ViewModels.Dialogs.AddDeviceDialogViewModel, ViewModels.Dialogs.AddDeviceDialogViewModel> context)
        {
            // The cast through "as" yields null when the dialog closes with anything other than an
            // AddDeviceDialogViewModel, so callers receive null for a cancelled dialog.
            var result = await DialogHost.Show(context.Input, "MainDialogHost") as ViewModels.Dialogs.AddDeviceDialogViewModel;

            context.SetOutput(result);
        }
    }
}
