// Stands in for MQTTnet.Extensions.Rpc (package not served here): the topics of one RPC call.
namespace MQTTnet.Extensions.Rpc;

public sealed class MqttRpcTopicPair
{
    public string RequestTopic { get; set; } = string.Empty;

    public string ResponseTopic { get; set; } = string.Empty;
}
