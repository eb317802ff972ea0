// Stands in for MQTTnet.Extensions.Rpc (package not served here): the topic strategy of an RPC call.
namespace MQTTnet.Extensions.Rpc;

/// <summary>
/// Makes the pair of topics one RPC call uses: the request is published to RequestTopic and the
/// answer is awaited on ResponseTopic.
/// </summary>
public interface IMqttRpcClientTopicGenerationStrategy
{
    MqttRpcTopicPair CreateRpcTopics(TopicGenerationContext context);
}
