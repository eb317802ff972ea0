// Stands in for MQTTnet.Extensions.Rpc (package not served here): the RPC client interface.
using MQTTnet.Protocol;

namespace MQTTnet.Extensions.Rpc;

public interface IMqttRpcClient : IDisposable
{
    /// <summary>
    /// Publishes payload as a request for methodName and returns the payload of the first message
    /// on the call's response topic. Throws MqttCommunicationTimedOutException when none arrives
    /// within timeout.
    /// </summary>
    Task<byte[]> ExecuteAsync(TimeSpan timeout, string methodName, byte[] payload, MqttQualityOfServiceLevel qualityOfServiceLevel, CancellationToken cancellationToken = default);
}
