// Stands in for MQTTnet.Extensions.Rpc (package not served here): builds MqttRpcClientOptions.
namespace MQTTnet.Extensions.Rpc;

public sealed class MqttRpcClientOptionsBuilder
{
    private IMqttRpcClientTopicGenerationStrategy? _topicGenerationStrategy;

    public MqttRpcClientOptionsBuilder WithTopicGenerationStrategy(IMqttRpcClientTopicGenerationStrategy value)
    {
        _topicGenerationStrategy = value ?? throw new ArgumentNullException(nameof(value));
        return this;
    }

    public MqttRpcClientOptions Build()
    {
        return new MqttRpcClientOptions { TopicGenerationStrategy = _topicGenerationStrategy };
    }
}
