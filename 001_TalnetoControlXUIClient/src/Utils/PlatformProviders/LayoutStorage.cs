using Talneto.ControlX.UIClient.LayoutManager;

namespace Talneto.ControlX.UIClient.Utils.PlatformProviders;

/// <summary>
/// Keeps the layout record in the client's JSON store.
/// </summary>
public static class LayoutStorage
{
    public static LayoutSettings? LoadObject(string key) => ControlXClientStorage.LoadObject<LayoutSettings>(key);

    public static void SaveObject(LayoutSettings obj, string key) => ControlXClientStorage.SaveObject(obj, key);
}
