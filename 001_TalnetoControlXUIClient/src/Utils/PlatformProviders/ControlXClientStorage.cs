using System.Text.Json;

namespace Talneto.ControlX.UIClient.Utils.PlatformProviders;

/// <summary>
/// Small JSON store: each key is one file &lt;key&gt;.json in the client's folder under the
/// user's application-data folder.
/// </summary>
public static class ControlXClientStorage
{
    public static string Folder { get; set; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create),
        "ControlX.UIClient");

    /// <summary>
    /// Null when nothing is stored under the key or the stored text cannot be read.
    /// </summary>
    public static T? LoadObject<T>(string key) where T : class
    {
        var file = Path.Combine(Folder, key + ".json");
        try
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<T>(File.ReadAllText(file)) : null;
        }
        catch (Exception e) when (e is IOException or JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Saves may come from several threads (the layout saves from two throttled streams), so
    /// writes are taken one at a time.
    /// </summary>
    public static void SaveObject<T>(T obj, string key) where T : class
    {
        lock (Gate)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(Path.Combine(Folder, key + ".json"), JsonSerializer.Serialize(obj));
        }
    }

    private static readonly object Gate = new();
}
