/*
 * Fluent builder for MqttFileDownloader: each With call stores one setting and returns the same
 * builder, and Build passes them to a new downloader. Left unset, the root topic and folder are
 * empty strings and the timeout is two seconds; every Build uses the one client given here.
 */
using MQTTnet;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

public class MqttFileDownloaderBuilder
{
    private readonly IMqttClient _mqttClient;
    private string _rootTopic = string.Empty;
    private string _folder = string.Empty;
    private TimeSpan _timeout = TimeSpan.FromSeconds(2);

    public MqttFileDownloaderBuilder(IMqttClient mqttClient)
    {
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
    }

    public MqttFileDownloaderBuilder WithRootTopic(string rootTopic)
    {
        _rootTopic = rootTopic;
        return this;
    }

    public MqttFileDownloaderBuilder WithFolder(string folder)
    {
        _folder = folder;
        return this;
    }

    public MqttFileDownloaderBuilder WithTimeout(TimeSpan timeout)
    {
        _timeout = timeout;
        return this;
    }

    public MqttFileDownloader Build()
    {
        return new MqttFileDownloader(_mqttClient, _rootTopic, _folder, _timeout);
    }
}
