using MQTTnet.Extensions.Rpc;

namespace Talneto.ControlX.Common.Mqtt;

/// <summary>
/// RPC topics under a fixed base topic: the request goes to &lt;baseTopic&gt;/&lt;methodName&gt; and the
/// answer is awaited on &lt;baseTopic&gt;/&lt;methodName&gt;/response/&lt;new guid "N"&gt;, so every call has
/// its own response topic.
/// </summary>
public class MqttRpcClientTopicGenerationWithParametersStrategy : IMqttRpcClientTopicGenerationStrategy
{
    private readonly string _baseTopic;

    public MqttRpcClientTopicGenerationWithParametersStrategy(string baseTopic)
    {
        _baseTopic = baseTopic ?? throw new ArgumentNullException(nameof(baseTopic));
    }

    public MqttRpcTopicPair CreateRpcTopics(TopicGenerationContext context)
    {
        ArgumentNullException.ThrowIfNull(context);
        string requestTopic = $"{_baseTopic}/{context.MethodName}";
        return new MqttRpcTopicPair
        {
            RequestTopic = requestTopic,
            ResponseTopic = $"{requestTopic}/response/{Guid.NewGuid():N}",
        };
    }
}
