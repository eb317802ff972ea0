namespace Talneto.ControlX.Common.Mqtt.MqttFileExchanger;

/// <summary>
/// One stage report of a file operation on the controller (…/v1/state/upload/&lt;guid&gt;/stage).
/// The last report has IsFinish set.
/// </summary>
public class FileOperationData
{
    public bool IsFinish { get; set; }
}
