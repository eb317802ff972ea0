namespace Talneto.ControlX.Data.ServiceDto;

/// <summary>
/// The controller's hardware (…/v1/state/hardware).
/// </summary>
public class HardwareInfoDto
{
    public string? SystemInfo { get; set; }
}
