namespace Talneto.ControlX.Data.ProjectDto;

/// <summary>
/// A raster of Width × Height cells. Each Footprint value is one used cell: column in the low 16
/// bits, row in the bits above.
/// </summary>
public class RasterDto
{
    public int Id { get; set; }

    public int Width { get; set; }

    public int Height { get; set; }

    public List<int>? Footprint { get; set; }

    /// <summary>
    /// The lamps of the raster, each on its universe and address (for the universe view's colours).
    /// </summary>
    public List<LampDto>? Lamps { get; set; }
}
