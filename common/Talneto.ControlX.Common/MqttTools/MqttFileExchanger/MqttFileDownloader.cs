using MQTTnet;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// Receives one file sent in parts under a root topic into a folder. The part transfer itself is
/// not written yet (it comes with the file-exchange issue): Listen completes without listening,
/// so no event is ever raised and the caller's own start timeout ends the download.
/// </summary>
public class MqttFileDownloader
{
    private readonly IMqttClient _mqttClient;
    private readonly string _rootTopic;
    private readonly string _folder;
    private readonly TimeSpan _timeout;

    public MqttFileDownloader(IMqttClient mqttClient, string rootTopic, string folder, TimeSpan timeout)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        _rootTopic = rootTopic;
        _folder = folder;
        _timeout = timeout;
    }

    public event EventHandler<MqttDownloadStartedArgs>? DownloadStarted;

    public event EventHandler<string>? DownloadCancelled;

    public event EventHandler<MqttUploadFileProgressEventArgs>? DownloadProgress;

    public event EventHandler<MqttDownloadCompletedArgs>? DownloadCompleted;

    /// <summary>
    /// Not implemented yet: completes without subscribing anything.
    /// </summary>
    public Task Listen()
    {
        return Task.CompletedTask;
    }

    public void StopListen()
    {
    }
}
