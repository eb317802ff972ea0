namespace Talneto.ControlX.Data.ProjectDto;

/// <summary>
/// An Art-Net device (…/ccx/project/devices/&lt;Id&gt;): its address and the universe id of each
/// port (null for an unused port).
/// </summary>
public class DeviceDto
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string IPAddress { get; set; } = string.Empty;

    public int?[] Universes { get; set; } = [];
}
