// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia.Controls;

namespace Material.Styles.Controls;

/// <summary>A content control drawn as a raised card: background, border, corner radius and shadow (template in Themes/MaterialControls.axaml).</summary>
public class Card : ContentControl
{
}
