/*
 * Shows the view model's remove-confirmation interaction as a dialog in the "MainDialogHost" host
 * while the view is active, and answers whether it was confirmed.
 */
using System.Reactive.Disposables;
using System.Threading.Tasks;
using ReactiveUI.Avalonia;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using ReactiveUI;

namespace Talneto.ControlX.UIClient.Views;


public partial class JobsCollectionView : ReactiveUserControl<JobsCollectionViewModel>
{
    public JobsCollectionView()
    {
        InitializeComponent();
        this.WhenActivated(d =>
        {
            // The registration is disposed on deactivation, and is skipped if no view model is set
            // yet.
            if (ViewModel != null)
                d(ViewModel.ConfirmRemove.RegisterHandler(ConfirmRemoveHandler));
        });
    }
    
    private async Task ConfirmRemoveHandler(IInteractionContext<ConfirmRemoveViewModel, bool> context)
    {
        var answer = await DialogHostAvalonia.DialogHost.Show(context.Input, "MainDialogHost");
        // Only a string result equal to "ok" in any case gives true; null or non-string results
        // give false.
        context.SetOutput((answer as string)?.ToLower() == "ok");
    }
}
