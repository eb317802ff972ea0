// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace Material.Styles.Controls;

/// <summary>A thin line under a field: the divider line, and a thicker ActiveBrush line while IsActive.</summary>
public class MaterialUnderline : TemplatedControl
{
    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<MaterialUnderline, bool>(nameof(IsActive));

    public static readonly StyledProperty<bool> IsHoveredProperty =
        AvaloniaProperty.Register<MaterialUnderline, bool>(nameof(IsHovered));

    public static readonly StyledProperty<IBrush?> ActiveBrushProperty =
        AvaloniaProperty.Register<MaterialUnderline, IBrush?>(nameof(ActiveBrush));

    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public bool IsHovered
    {
        get => GetValue(IsHoveredProperty);
        set => SetValue(IsHoveredProperty, value);
    }

    public IBrush? ActiveBrush
    {
        get => GetValue(ActiveBrushProperty);
        set => SetValue(ActiveBrushProperty, value);
    }
}
