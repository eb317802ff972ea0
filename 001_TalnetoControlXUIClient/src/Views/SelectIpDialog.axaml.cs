using ReactiveUI.Avalonia;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;

namespace Talneto.ControlX.UIClient.Views.Dialogs;

/// <summary>
/// Lists the controller's network interfaces; a ReactiveUserControl so that showing it activates
/// the view model, which starts the first request.
/// </summary>
public partial class SelectIpDialog : ReactiveUserControl<SelectIpDialogViewModel>
{
    public SelectIpDialog()
    {
        InitializeComponent();
    }
}
