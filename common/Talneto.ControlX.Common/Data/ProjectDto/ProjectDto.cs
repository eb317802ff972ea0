namespace Talneto.ControlX.Data.ProjectDto;

/// <summary>
/// The controller's current project (…/v1/state/project), as the dashboard shows it.
/// </summary>
public class ProjectDto
{
    public string Name { get; set; } = string.Empty;

    public DateTime Date { get; set; }

    public int Fps { get; set; }

    public int TotalLamps { get; set; }

    public int TotalRasters { get; set; }

    public int TotalScenarios { get; set; }

    public int TotalUniverses { get; set; }

    public int TotalDevices { get; set; }

    /// <summary>
    /// The text set through …/ccx/project/coordinates/on.
    /// </summary>
    public string Coordinates { get; set; } = string.Empty;

    /// <summary>
    /// The text set through …/ccx/project/description/on.
    /// </summary>
    public string Description { get; set; } = string.Empty;
}
