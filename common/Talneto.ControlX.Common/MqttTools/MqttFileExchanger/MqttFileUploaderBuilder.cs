/*
 * Fluent builder for MqttFileUploader: each With call stores one setting and returns the same
 * builder, and Build hands them to a new uploader. Defaults are a two-second acknowledgement
 * timeout, an empty root topic and parts of 1048576 bytes, so a 2,500,000-byte file goes in three
 * parts.
 */
using MQTTnet;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

public class MqttFileUploaderBuilder
{
    private readonly IMqttClient _mqttClient;
    private TimeSpan _timeout = TimeSpan.FromSeconds(2);
    private string _rootTopic = string.Empty;
    private int _partSize = 1048576;

    public MqttFileUploaderBuilder(IMqttClient mqttClient)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
    }

    public MqttFileUploaderBuilder WithTimeout(TimeSpan timeout)
    {
        _timeout = timeout;
        return this;
    }

    public MqttFileUploaderBuilder WithRootTopic(string rootTopic)
    {
        _rootTopic = rootTopic;
        return this;
    }

    public MqttFileUploaderBuilder WithPartSize(int partSize)
    {
        _partSize = partSize;
        return this;
    }

    public MqttFileUploader Build()
    {
        return new MqttFileUploader(_mqttClient, _rootTopic, _partSize, _timeout);
    }
}
