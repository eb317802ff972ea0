namespace Talneto.ControlX.UIClient.Service.Common;

/// <summary>
/// Where and how to log in to the MQTT broker.
/// </summary>
public class LoginOptions
{
    public string Host { get; set; } = string.Empty;

    public int Port { get; set; } = 1883;

    public string Username { get; set; } = string.Empty;

    public string Password { get; set; } = string.Empty;

    public MqttProtocols Protocol { get; set; } = MqttProtocols.Mqtt;

    /// <summary>
    /// Path of the WebSocket endpoint (ws://Host:Port/Basepath), e.g. "mqtt".
    /// </summary>
    public string Basepath { get; set; } = string.Empty;
}
