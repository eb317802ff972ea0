using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.ViewModels;

namespace Talneto.ControlX.UIClient.Factories;

/// <summary>
/// Maps a section name to a factory, so each Create call returns a fresh section; unknown names
/// throw.
/// </summary>
public class ServiceSectionFactory(IDictionary<string, Func<ServiceSection>> sectionFactories)
{
	public ServiceSection Create(string name)
	{
		if (sectionFactories.TryGetValue(name, out var factoryMethod))
		{
			return factoryMethod();
		}
		throw new Exception($"Can't find section named {name}");
	}

	/// <summary>
	/// The section names in menu order.
	/// </summary>
	public IEnumerable<string> Names => sectionFactories.Keys;

	/// <summary>
	/// The sections of one opened controller service, in menu order. Each section adds one line,
	/// e.g. ["Devices"] = () => ActivatorUtilities.CreateInstance&lt;DevicesSectionViewModel&gt;(services, service),
	/// which passes the service and takes the rest (SnackbarService, IUpdateChecker, …) from the app's services.
	/// </summary>
	public static ServiceSectionFactory ForService(ControlXService service, IServiceProvider services) =>
		new(new Dictionary<string, Func<ServiceSection>>
		{
			["Dashboard"] = () => new DashboardViewModel(service),
			["Actions"] = () => new ViewModels.Sections.ActionsSectionViewModel(service),
			["Universes"] = () => new UniversesSectionViewModel(service),
			["Rasters"] = () => new RastersSectionViewModel(service),
			["Devices"] = () => Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<DevicesSectionViewModel>(services, service),
			["Scheduler"] = () => Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<ViewModels.Sections.Schedulers.SchedulerSectionViewModel>(services, service),
			["History"] = () => new HistoryManagerViewModel(service),
			["ServiceMode"] = () => new ViewModels.Sections.ServiceMode.ServiceModeSectionViewModel(service),
			["Settings"] = () => Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<SettingsViewModel>(services, service),
			["ImportExport"] = () => new ViewModels.Sections.ImportExportViewModel(service),
		});
}
