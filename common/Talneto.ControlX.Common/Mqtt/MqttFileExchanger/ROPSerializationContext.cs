using System.Text.Json.Serialization;

namespace Talneto.ControlX.Common.Mqtt.MqttFileExchanger;

[JsonSerializable(typeof(RequestOperationResult))]
public partial class ROPSerializationContext : JsonSerializerContext
{
}
