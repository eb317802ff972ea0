using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Controls;

namespace Talneto.ControlX.UIClient.ViewLocator;

/// <summary>
/// Maps each view model type to a factory for its view. Every type that is shown through the
/// locator needs an entry here, or it renders as a "not found" text block.
/// </summary>
public class DefaultViewRegistrator:IViewRegistrator
{
    /// <param name="viewLocator"></param>
    public void RegisterViews(IStaticViewLocator viewLocator)
    {
        // Keys are full type names, and a type registered twice keeps only its first factory.
        // The entries of the other screens come back with the issues that build their view models.
        viewLocator.AddView<LoginViewModel>(() => new LoginView());
        viewLocator.AddView<SelectServiceViewModel>(() => new SelectServiceView());
        viewLocator.AddView<MainServiceViewModel>(() => new MainServiceView());
        viewLocator.AddView<AboutWindowViewModel>(() => new AboutView());
    }
}
