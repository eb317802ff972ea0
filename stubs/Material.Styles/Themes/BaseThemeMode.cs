// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
namespace Material.Styles.Themes;

/// <summary>Which palette a MaterialTheme uses: Inherit follows the app's theme variant (Light/Dark).</summary>
public enum BaseThemeMode
{
    Inherit,
    Light,
    Dark,
}
