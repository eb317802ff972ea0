using Avalonia;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;

namespace Talneto.ControlX.UIClient;

/// <summary>
/// Loads the licence (agreement) file, if one is present, for the application (App.6 calls this
/// before the XAML loads). The text is only read and kept; it grants nothing, unlocks nothing and
/// no check depends on it. The icon pack is the one built into Material.Icons.Avalonia, so there
/// is no local pack to load.
/// </summary>
public sealed class LicensesProvider
{
    public const string LicenseFileName = "license.lic";

    private static LicensesProvider? _instance;

    private LicensesProvider(Application application)
    {
        Application = application;
        var file = Path.Combine(ControlXClientStorage.Folder, LicenseFileName);
        LicenseText = File.Exists(file) ? File.ReadAllText(file) : null;
    }

    public Application Application { get; }

    /// <summary>
    /// The licence file's text, or null when there is none.
    /// </summary>
    public string? LicenseText { get; }

    public static LicensesProvider GetInstance2(Application application) =>
        _instance ??= new LicensesProvider(application);
}
