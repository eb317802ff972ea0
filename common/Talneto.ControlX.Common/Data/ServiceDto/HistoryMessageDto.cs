namespace Talneto.ControlX.Data.ServiceDto;

/// <summary>
/// One entry of the controller's message history (…/ccx/history, …/ccx/history/last), as the
/// history view shows it.
/// </summary>
public class HistoryMessageDto
{
    /// <summary>
    /// Kind of entry, e.g. "Info", "Warning", "Error".
    /// </summary>
    public string Type { get; set; } = string.Empty;

    public DateTimeOffset Time { get; set; }

    public string Source { get; set; } = string.Empty;

    public string Message { get; set; } = string.Empty;
}
