namespace Talneto.ControlX.Data.ServiceDto;

/// <summary>
/// The controller's licence (…/v1/state/license). The client only stores it.
/// </summary>
public class LicenseInfoDto
{
}
