/*
 * Registers, on the locator passed in, which view to build for each dialog, section and scheduler
 * view model. Each call pairs a view model type with a factory that creates its view. On a
 * StaticViewLocator the key is the type's full name, so the namespaces imported here only serve to
 * name the types. There, registering the same type twice keeps the first factory.
 */
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Controls;
using Talneto.ControlX.UIClient.Views.Dialogs;
using Talneto.ControlX.UIClient.Views.Sections;

namespace Talneto.ControlX.UIClient.ViewLocator;

public class DefaultViewRegistrator:IViewRegistrator
{
    /// <param name="viewLocator"></param>
    public void RegisterViews(IStaticViewLocator viewLocator)
    {
        // Each factory is a lambda, so every Build call for that view model creates a new view
        // instance instead of reusing one.
        viewLocator.AddView<LoginViewModel>(() => new LoginView());
        viewLocator.AddView<SelectServiceViewModel>(() => new SelectServiceView());
        viewLocator.AddView<MainServiceViewModel>(() => new MainServiceView());
        viewLocator.AddView<ConfirmRemoveViewModel>(() => new ConfirmRemoveView());
        viewLocator.AddView<AddDeviceDialogViewModel>(() => new AddDeviceDialogView());
        viewLocator.AddView<AboutWindowViewModel>(() => new AboutView());
        viewLocator.AddView<UpdateDialogViewModel>(() => new UpdateDialogView());
        viewLocator.AddView<SelectIpDialogViewModel>(() => new SelectIpDialog());
        viewLocator.AddView<SettingsViewModel>(() => new SettingsView());
        viewLocator.AddView<ImportExportViewModel>(() => new ImportExportView());
        
        // The section view models below are keyed the same way as the dialogs above; the grouping
        // only separates them for reading.
        viewLocator.AddView<UniversesSectionViewModel>(() => new UniversesSectionView());
        viewLocator.AddView<DevicesSectionViewModel>(() => new DevicesSectionView());
        viewLocator.AddView<DeviceViewModel>(() => new DeviceView());
        viewLocator.AddView<RastersSectionViewModel>(() => new RastersSectionView());
        viewLocator.AddView<PlayerTaskViewModel>(() => new PlayerTaskView());
        viewLocator.AddView<ActionsSectionViewModel>(() => new ActionSectionView());
        // ActionsContextMenu has no ViewModel suffix but is still looked up by its runtime type's
        // full name like the others.
        viewLocator.AddView<ActionsContextMenu>(() => new ActionsContextMenuView());
        viewLocator.AddView<DashboardViewModel>(() => new DashboardView());
        viewLocator.AddView<HistoryManagerViewModel>(() => new HistoryManagerView());
        
        viewLocator.AddView<SchedulerSectionViewModel>(() => new SchedulerSectionView());
        viewLocator.AddView<JobsCollectionViewModel>(() => new JobsCollectionView());
        viewLocator.AddView<TimeTableViewModel>(() => new TimeTableView());
        viewLocator.AddView<SchedulerJobViewModel>(() => new SchedulerJobView());
        viewLocator.AddView<TriggerActionsViewModel>(() => new TriggerActionsView());
        // The full namespace path only names the type here; its key is still the type's full name.
        viewLocator.AddView<ViewModels.Sections.ServiceMode.ServiceModeSectionViewModel>(() => new ServiceModeSectionView());
    }
}
