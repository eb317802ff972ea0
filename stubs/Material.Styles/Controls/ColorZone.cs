// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia.Controls;

namespace Material.Styles.Controls;

/// <summary>A content control on the primary colour (template in Themes/MaterialControls.axaml).</summary>
public class ColorZone : ContentControl
{
}
