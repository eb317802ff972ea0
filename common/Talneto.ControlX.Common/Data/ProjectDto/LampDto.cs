namespace Talneto.ControlX.Data.ProjectDto;

/// <summary>
/// A lamp: PixelsCount pixels starting at channel Address of universe UniverseId, each pixel
/// spanning PixelColors.Count channels in that order.
/// </summary>
public class LampDto
{
    public int Id { get; set; }

    public int PixelsCount { get; set; }

    public int UniverseId { get; set; }

    public int Address { get; set; }

    public bool IsReverse { get; set; }

    public List<ControlXColorCodes> PixelColors { get; set; } = [];
}
