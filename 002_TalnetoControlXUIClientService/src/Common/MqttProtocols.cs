namespace Talneto.ControlX.UIClient.Service.Common;

/// <summary>
/// Broker transports: plain TCP, WebSocket, and TCP with TLS 1.2.
/// </summary>
public enum MqttProtocols
{
    Mqtt,
    Ws,
    Mqtts,
}
