// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia;
using Avalonia.Media;

namespace Material.Styles.Assists;

/// <summary>UncheckedBackground attached property of a toggle button (used by MaterialFlatToggleButton while unchecked).</summary>
public static class ToggleButtonAssist
{
    public static readonly AttachedProperty<IBrush?> UncheckedBackgroundProperty =
        AvaloniaProperty.RegisterAttached<AvaloniaObject, IBrush?>("UncheckedBackground", typeof(ToggleButtonAssist));

    public static void SetUncheckedBackground(AvaloniaObject element, IBrush? value) => element.SetValue(UncheckedBackgroundProperty, value);

    public static IBrush? GetUncheckedBackground(AvaloniaObject element) => element.GetValue(UncheckedBackgroundProperty);
}
