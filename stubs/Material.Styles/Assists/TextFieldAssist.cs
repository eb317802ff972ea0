// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia;

namespace Material.Styles.Assists;

/// <summary>Label attached property of a text field (carried from a NumericUpDown to its inner TextBox).</summary>
public static class TextFieldAssist
{
    public static readonly AttachedProperty<string?> LabelProperty =
        AvaloniaProperty.RegisterAttached<AvaloniaObject, string?>("Label", typeof(TextFieldAssist));

    public static void SetLabel(AvaloniaObject element, string? value) => element.SetValue(LabelProperty, value);

    public static string? GetLabel(AvaloniaObject element) => element.GetValue(LabelProperty);
}
