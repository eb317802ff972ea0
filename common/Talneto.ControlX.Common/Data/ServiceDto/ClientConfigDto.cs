namespace Talneto.ControlX.Data.ServiceDto;

/// <summary>
/// The controller's settings as one object (…/ccx/settings, …/ccx/settings/on). The client reads
/// no member of it.
/// </summary>
public class ClientConfigDto
{
}
