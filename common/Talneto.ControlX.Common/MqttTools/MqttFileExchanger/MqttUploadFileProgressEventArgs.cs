namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// Progress of a file transfer in parts: CurrentPart counts from 1 up to TotalPart.
/// </summary>
public class MqttUploadFileProgressEventArgs : EventArgs
{
    public MqttUploadFileProgressEventArgs(int currentPart, int totalPart)
    {
        CurrentPart = currentPart;
        TotalPart = totalPart;
    }

    public int CurrentPart { get; }

    public int TotalPart { get; }
}
