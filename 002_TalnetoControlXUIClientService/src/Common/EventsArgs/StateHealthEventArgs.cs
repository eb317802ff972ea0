namespace Talneto.ControlX.UIClient.Service.Common.EventsArgs;

/// <summary>
/// A heartbeat of the controller: the time it reported.
/// </summary>
public class StateHealthEventArgs : EventArgs
{
    public DateTimeOffset LastTime { get; set; }
}
