namespace Talneto.ControlX.UIClient.Service.Common;

/// <summary>
/// A controller service seen on the broker, filled from its retained state topics.
/// </summary>
public class ControlXServiceDescriptor
{
    /// <summary>
    /// The topic that first announced the service.
    /// </summary>
    public string Topic { get; set; } = string.Empty;

    /// <summary>
    /// The service id: the topic segment after talneto/cx.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Time of the last heartbeat; MinValue until the first one arrives.
    /// </summary>
    public DateTimeOffset LastTime { get; set; } = DateTimeOffset.MinValue;

    public string? VersionControlX { get; set; }

    /// <summary>
    /// The friendly name of the service.
    /// </summary>
    public string? ServiceName { get; set; }

    public string? ProjectName { get; set; }

    public DmxPlayerState DmxState { get; set; }

    public bool SchedulerState { get; set; }
}
