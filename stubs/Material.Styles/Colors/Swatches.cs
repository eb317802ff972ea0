// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia.Media;

namespace Material.Colors;

/// <summary>Primary colours a MaterialTheme can take.</summary>
public enum PrimaryColor
{
    Blue,
    Indigo,
    Teal,
    Green,
    Orange,
    Red,
    Purple,
    BlueGrey,
}

/// <summary>Secondary (accent) colours a MaterialTheme can take.</summary>
public enum SecondaryColor
{
    Amber,
    Blue,
    Teal,
    Green,
    Lime,
    Orange,
    Red,
    Purple,
}

/// <summary>Light, mid and dark tone of each named colour.</summary>
internal static class Swatches
{
    private static readonly Dictionary<string, (Color Light, Color Mid, Color Dark)> Tones = new()
    {
        ["Blue"] = (Color.Parse("#64B5F6"), Color.Parse("#2196F3"), Color.Parse("#1976D2")),
        ["Indigo"] = (Color.Parse("#7986CB"), Color.Parse("#3F51B5"), Color.Parse("#303F9F")),
        ["Teal"] = (Color.Parse("#4DB6AC"), Color.Parse("#009688"), Color.Parse("#00796B")),
        ["Green"] = (Color.Parse("#81C784"), Color.Parse("#4CAF50"), Color.Parse("#388E3C")),
        ["Orange"] = (Color.Parse("#FFB74D"), Color.Parse("#FF9800"), Color.Parse("#F57C00")),
        ["Red"] = (Color.Parse("#E57373"), Color.Parse("#F44336"), Color.Parse("#D32F2F")),
        ["Purple"] = (Color.Parse("#BA68C8"), Color.Parse("#9C27B0"), Color.Parse("#7B1FA2")),
        ["BlueGrey"] = (Color.Parse("#90A4AE"), Color.Parse("#607D8B"), Color.Parse("#455A64")),
        ["Amber"] = (Color.Parse("#FFD54F"), Color.Parse("#FFC107"), Color.Parse("#FFA000")),
        ["Lime"] = (Color.Parse("#DCE775"), Color.Parse("#CDDC39"), Color.Parse("#AFB42B")),
    };

    public static (Color Light, Color Mid, Color Dark) Of(PrimaryColor color) => Tones[color.ToString()];

    public static (Color Light, Color Mid, Color Dark) Of(SecondaryColor color) => Tones[color.ToString()];

    /// <summary>Black or white, whichever reads better on the given colour.</summary>
    public static Color ForegroundOn(Color color) =>
        0.299 * color.R + 0.587 * color.G + 0.114 * color.B > 160 ? Color.Parse("#DD000000") : Color.Parse("#FFFFFFFF");
}
