using MQTTnet;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// Sends one file in parts under a root topic. The part transfer itself is not written yet (it
/// comes with the file-exchange issue): UploadFile sends nothing and reports failure.
/// </summary>
public class MqttFileUploader
{
    private readonly IMqttClient _mqttClient;
    private readonly string _rootTopic;
    private readonly int _partSize;
    private readonly TimeSpan _timeout;

    public MqttFileUploader(IMqttClient mqttClient, string rootTopic, int partSize, TimeSpan timeout)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        _rootTopic = rootTopic;
        _partSize = partSize;
        _timeout = timeout;
    }

    public event EventHandler<MqttUploadFileProgressEventArgs>? UploadFileProgress;

    public event EventHandler? UploadFileCompleted;

    /// <summary>
    /// Not implemented yet: returns false without sending anything and raises no event.
    /// </summary>
    public Task<bool> UploadFile(string filename, string operation, CancellationToken cancellationToken)
    {
        return Task.FromResult(false);
    }
}
