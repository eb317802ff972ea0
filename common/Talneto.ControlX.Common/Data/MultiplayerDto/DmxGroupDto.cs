using Talneto.ControlX.Common.MultiplayerDto;

namespace Talneto.ControlX.Data.MultiplayerDto;

/// <summary>
/// A group of actions (scenarios) on …/v1/groups/&lt;Id&gt;. Actions are keyed by their order in the
/// group, which is the last segment of …/v1/groups/&lt;Id&gt;/&lt;order&gt;.
/// </summary>
public class DmxGroupDto
{
    public int Id { get; set; }

    /// <summary>
    /// Group level, 0..100.
    /// </summary>
    public int Level { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Order (key in Actions) of the action that is playing in the group; null when none is.
    /// </summary>
    public int? Current { get; set; }

    public Dictionary<int, DmxPlayerTaskDto> Actions { get; set; } = new();
}
