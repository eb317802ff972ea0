/*
 * JSON body of the start message, with the source-generated serializer context both sides use to
 * write and read it.
 */
using System.Text.Json.Serialization;

namespace Talneto.ControlX.MqttTools.MqttFileExchanger;

/// <summary>
/// Payload of &lt;root&gt;/start (see MqttFileUploader for the framing).
/// </summary>
internal class MqttFileStartInfo
{
    public string FileName { get; set; } = string.Empty;

    public string Operation { get; set; } = string.Empty;

    /// <summary>
    /// At least 1 as written by MqttFileUploader.
    /// </summary>
    public int TotalParts { get; set; }

    public long Size { get; set; }
}

[JsonSerializable(typeof(MqttFileStartInfo))]
internal partial class MqttFileExchangerSerializationContext : JsonSerializerContext
{
}
