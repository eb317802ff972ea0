/*
 * Gzip helpers for UTF-8 text, plus an extension that reads an MQTT payload as text and
 * decompresses it first when the message is marked as zipped.
 */
using System.Buffers;
using System.IO.Compression;
using MQTTnet;

namespace Talneto.ControlX.UIClient.Service.Utils;

public static class ZipHelper
{
    public static byte[] Zip(string source)
    {
        // Empty or null text gives a zero-length array, and Unzip maps that back to an empty
        // string, so empty text round-trips without a gzip header.
        if (string.IsNullOrEmpty(source)) return [];
        using var inputStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(source));
        using var outputStream = new MemoryStream();
        using (var gzipStream = new GZipStream(outputStream, CompressionMode.Compress))
        {
            inputStream.CopyTo(gzipStream);
            gzipStream.Flush();
        }
        // Flush does not write the gzip footer; disposing the gzip stream does, so the array is
        // taken after it is closed.
        return outputStream.ToArray();
    }

    public static string Unzip(byte[] source)
    {
        if (source == null || source.Length == 0) return string.Empty;
        using var inputStream = new MemoryStream(source);
        using var outputStream = new MemoryStream();
        using (var gzipStream = new GZipStream(inputStream, CompressionMode.Decompress))
        {
            gzipStream.CopyTo(outputStream);
            return System.Text.Encoding.UTF8.GetString(outputStream.ToArray());
        }
    }

    public static string? ConvertPayloadFromZip(this MqttApplicationMessage message)
    {
        // ContentType is compared ignoring case, so "ZIP" also selects decompression; a missing or
        // different content type is read as plain text.
        return string.Equals(message.ContentType, "zip", StringComparison.OrdinalIgnoreCase)
            ? Unzip(message.Payload.ToArray())
            : message.ConvertPayloadToString();
    }
}
