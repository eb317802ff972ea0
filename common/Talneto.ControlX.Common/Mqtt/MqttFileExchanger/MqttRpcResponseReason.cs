namespace Talneto.ControlX.Common.Mqtt.MqttFileExchanger;

/// <summary>
/// Why an RPC ended. A reply names it in its "reason" user property (a missing property means
/// Ok); Timeout is set by the caller when no reply came in time.
/// </summary>
public enum MqttRpcResponseReason
{
    Ok,
    Cancel,
    Timeout,
    NoResponder,
    Error,
}
