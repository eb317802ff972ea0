namespace Talneto.ControlX.Common.Mqtt;

/// <summary>
/// One command for MqttMessageDispatcher.ExecuteCommand: it is published to
/// &lt;commandTopic&gt;/rpc/&lt;Target&gt;/&lt;Method&gt; with Parameters as the UTF-8 payload.
/// </summary>
public class MqttRpcCommand
{
    public MqttRpcCommand(string target, string method, string parameters)
    {
        Target = target;
        Method = method;
        Parameters = parameters;
    }

    public string Target { get; }

    public string Method { get; }

    public string Parameters { get; }
}
