using ReactiveUI.Avalonia;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;

namespace Talneto.ControlX.UIClient.Views.Dialogs;

/// <summary>
/// Shows the download of an update and then offers to apply it now or when the app exits; a
/// ReactiveUserControl so that showing it activates the view model, which starts the download.
/// </summary>
public partial class UpdateDialogView : ReactiveUserControl<UpdateDialogViewModel>
{
    public UpdateDialogView()
    {
        InitializeComponent();
    }
}
