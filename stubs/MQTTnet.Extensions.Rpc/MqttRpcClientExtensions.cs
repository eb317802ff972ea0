// Stands in for MQTTnet.Extensions.Rpc (package not served here): the string-payload call.
using System.Text;
using MQTTnet.Protocol;

namespace MQTTnet.Extensions.Rpc;

public static class MqttRpcClientExtensions
{
    /// <summary>
    /// Sends payload as UTF-8 text; a null payload is sent empty.
    /// </summary>
    public static Task<byte[]> ExecuteAsync(this IMqttRpcClient client, TimeSpan timeout, string methodName, string payload, MqttQualityOfServiceLevel qualityOfServiceLevel, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(client);
        return client.ExecuteAsync(timeout, methodName, Encoding.UTF8.GetBytes(payload ?? string.Empty), qualityOfServiceLevel, cancellationToken);
    }
}
