namespace Talneto.ControlX.Common.Mqtt;

/// <summary>
/// The root of every ControlX topic. Both names carry the same value: the service library uses
/// CONST_MQTT_PREFIX in one place and MqttRootTopic in others.
/// </summary>
public static class Constants
{
    public const string CONST_MQTT_PREFIX = "talneto/cx";

    public const string MqttRootTopic = "talneto/cx";
}
