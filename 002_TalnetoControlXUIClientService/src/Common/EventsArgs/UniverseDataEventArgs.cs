namespace Talneto.ControlX.UIClient.Service.Common.EventsArgs;

/// <summary>
/// Live channel data of one universe.
/// </summary>
public class UniverseDataEventArgs : EventArgs
{
    public int UniverseId { get; set; }

    public byte[] Data { get; set; } = [];
}
