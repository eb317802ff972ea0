namespace Talneto.ControlX.Data.ProjectDto;

/// <summary>
/// The project layout on …/ccx/project/lcad_info: all rasters and universes at once.
/// </summary>
public class ProjectComposeDto
{
    public List<RasterDto> Rasters { get; set; } = [];

    public List<UniverseDto> Universes { get; set; } = [];
}
