using Talneto.ControlX.Common.Mqtt.MqttFileExchanger;

namespace Talneto.ControlX.Common.Mqtt;

/// <summary>
/// Outcome of MqttMessageDispatcher.ExecuteCommand: the reason the responder gave (Timeout when
/// none answered) and the response text (null when the reply was empty or none came).
/// </summary>
public class MqttRpcCommandResult
{
    public MqttRpcCommandResult(MqttRpcResponseReason reason, string? response)
    {
        Reason = reason;
        Response = response;
    }

    public MqttRpcResponseReason Reason { get; }

    public string? Response { get; }
}
