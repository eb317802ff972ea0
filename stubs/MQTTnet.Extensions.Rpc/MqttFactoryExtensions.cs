// Stands in for MQTTnet.Extensions.Rpc (package not served here): creates an RPC client from the factory.
namespace MQTTnet.Extensions.Rpc;

public static class MqttFactoryExtensions
{
    public static IMqttRpcClient CreateMqttRpcClient(this MqttClientFactory factory, IMqttClient mqttClient, MqttRpcClientOptions rpcClientOptions)
    {
        ArgumentNullException.ThrowIfNull(factory);
        return new MqttRpcClient(mqttClient, rpcClientOptions);
    }
}
