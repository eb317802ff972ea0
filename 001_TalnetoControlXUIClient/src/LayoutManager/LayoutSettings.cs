/*
 * Plain data holder for the layout, which the view model loads and saves as a whole.
 */
namespace Talneto.ControlX.UIClient.LayoutManager;

public class LayoutSettings
{
    /// <summary>
    /// The single key under which the whole layout is stored and read.
    /// </summary>
    public const string LayoutSettingsKey = "LayoutSettings";

    public double ScenarioHeight { get; set; }
    public double ScenarioWidth { get; set; }
    public double ProjectInfoWidth { get; set; }
    public double SchedulerHistoryWidth { get; set; }
    public double SchedulerHistoryCurrentHeight { get; set; }
    public bool IsSimpleMode { get; set; }
    public bool IsMaximized { get; set; }
    /// <summary>
    /// These window defaults apply whenever a new object is created, for example when nothing has
    /// been stored yet.
    /// </summary>
    public int WindowHeight { get; set; } = 600;
    public int WindowWidth { get; set; } = 700;
    public int WindowX { get; set; } = 100;
    public int WindowY { get; set; } = 100;
    public bool IsLeftSideOpen { get; set; } = true;
}
