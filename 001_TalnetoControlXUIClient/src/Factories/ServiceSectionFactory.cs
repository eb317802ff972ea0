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
}
