// Stands in for MQTTnet.Extensions.Rpc (package not served here): the options of an RPC client.
namespace MQTTnet.Extensions.Rpc;

public sealed class MqttRpcClientOptions
{
    /// <summary>
    /// Makes the request and response topics of each call.
    /// </summary>
    public IMqttRpcClientTopicGenerationStrategy? TopicGenerationStrategy { get; set; }
}
