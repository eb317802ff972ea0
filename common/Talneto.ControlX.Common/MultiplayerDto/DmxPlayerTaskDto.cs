namespace Talneto.ControlX.Common.MultiplayerDto;

/// <summary>
/// One action (scenario) of a group, on …/v1/groups/&lt;GroupId&gt;/&lt;Idx&gt;.
/// </summary>
public class DmxPlayerTaskDto
{
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Action level, 0..100.
    /// </summary>
    public int Level { get; set; }

    public int GroupId { get; set; }

    public int Idx { get; set; }

    public int ActionType { get; set; }
}
