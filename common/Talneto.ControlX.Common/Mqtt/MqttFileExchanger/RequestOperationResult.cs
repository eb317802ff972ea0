namespace Talneto.ControlX.Common.Mqtt.MqttFileExchanger;

/// <summary>
/// The controller's answer to an upload request: {"Result":true} accepts it.
/// </summary>
public class RequestOperationResult
{
    public bool Result { get; set; }
}
