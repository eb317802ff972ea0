/*
 * One universe of the project layout, carrying only its number.
 */
namespace Talneto.ControlX.Data.ProjectDto;

public class UniverseDto
{
    /// <summary>
    /// A ushort, so values run from 0 to 65535.
    /// </summary>
    public ushort UId { get; set; }
}
