using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace Talneto.LocalizationService.Core.Localization;

/// <summary>
/// Texts of the current language by key. Each language is an embedded resource named
/// "…Lang.&lt;culture&gt;.json" holding one JSON object of key/text pairs.
/// </summary>
public class Localizer : INotifyPropertyChanged
{
    /// <summary>
    /// Property name that tells bindings every indexer value changed.
    /// </summary>
    public const string IndexerName = "Item[]";

    private Assembly? _assembly;
    private Dictionary<string, string> _defaultStrings = new();
    private Dictionary<string, string> _strings = new();

    public event PropertyChangedEventHandler? PropertyChanged;

    public event EventHandler? LanguageChanged;

    /// <summary>
    /// Text of <paramref name="key"/> in the current language, else in the default language,
    /// else the key itself.
    /// </summary>
    public string this[string key] =>
        _strings.TryGetValue(key, out var text) || _defaultStrings.TryGetValue(key, out text) ? text : key;

    internal void Initialize(Assembly assembly, string defaultCulture)
    {
        _assembly = assembly;
        _defaultStrings = Load(defaultCulture);
        SwitchLanguage(defaultCulture);
    }

    public void SwitchLanguage(string culture)
    {
        CultureInfo.CurrentUICulture = CultureInfo.GetCultureInfo(culture);
        _strings = Load(culture);

        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(IndexerName));
        LanguageChanged?.Invoke(this, EventArgs.Empty);
    }

    private Dictionary<string, string> Load(string culture)
    {
        var resourceName = _assembly?.GetManifestResourceNames()
            .FirstOrDefault(name => name.EndsWith($"Lang.{culture}.json", StringComparison.OrdinalIgnoreCase));
        if (resourceName is null)
            return new Dictionary<string, string>();

        using var stream = _assembly!.GetManifestResourceStream(resourceName)!;
        return JsonSerializer.Deserialize<Dictionary<string, string>>(stream) ?? new Dictionary<string, string>();
    }
}
