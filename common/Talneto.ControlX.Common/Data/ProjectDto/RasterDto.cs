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
}
