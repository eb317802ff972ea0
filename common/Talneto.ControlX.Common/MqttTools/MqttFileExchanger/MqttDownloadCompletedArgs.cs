namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// The received file (full path in the downloader's folder) and the operation name the sender
/// gave with it.
/// </summary>
public class MqttDownloadCompletedArgs : EventArgs
{
    public MqttDownloadCompletedArgs(string filePath, string operation)
    {
        FilePath = filePath;
        Operation = operation;
    }

    public string FilePath { get; }

    public string Operation { get; }
}
