// Stands in for MQTTnet.Extensions.Rpc (package not served here): what a topic strategy is told about a call.
using MQTTnet.Protocol;

namespace MQTTnet.Extensions.Rpc;

public sealed class TopicGenerationContext
{
    public TopicGenerationContext(IMqttClient mqttClient, MqttRpcClientOptions options, string methodName, MqttQualityOfServiceLevel qualityOfServiceLevel)
    {
        MqttClient = mqttClient;
        Options = options;
        MethodName = methodName;
        QualityOfServiceLevel = qualityOfServiceLevel;
    }

    public IMqttClient MqttClient { get; }

    public MqttRpcClientOptions Options { get; }

    public string MethodName { get; }

    public MqttQualityOfServiceLevel QualityOfServiceLevel { get; }
}
