namespace Talneto.ControlX.Data.ServiceDto;

/// <summary>
/// Service-mode output (…/ccx/service/set): the channel data to send to each listed universe.
/// </summary>
public class ServiceModeDataDto
{
    public List<ushort> UniversesList { get; set; } = [];

    public byte[] Data { get; set; } = [];
}
