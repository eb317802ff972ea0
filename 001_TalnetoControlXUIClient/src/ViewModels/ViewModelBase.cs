using ReactiveUI;
using ReactiveUI.Validation.Helpers;

namespace Talneto.ControlX.UIClient.ViewModels;

public class ViewModelBase : ReactiveValidationObject, IActivatableViewModel
{
    /// <summary>
    /// Lets a view model run this.WhenActivated blocks while its ReactiveUserControl is shown.
    /// </summary>
    public ViewModelActivator Activator { get; } = new();
}
