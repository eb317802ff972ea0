// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Material.Styles.Assists;

public enum ShadowDepth
{
    Depth0,
    Depth1,
    Depth2,
    Depth3,
    Depth4,
    Depth5,
}

/// <summary>ShadowDepth attached property: on a Border it sets the matching BoxShadow (Card passes it to its template border).</summary>
public static class ShadowAssist
{
    public static readonly AttachedProperty<ShadowDepth> ShadowDepthProperty =
        AvaloniaProperty.RegisterAttached<AvaloniaObject, ShadowDepth>("ShadowDepth", typeof(ShadowAssist));

    static ShadowAssist()
    {
        ShadowDepthProperty.Changed.AddClassHandler<Border>((border, e) =>
            border.BoxShadow = ToBoxShadows((ShadowDepth)e.NewValue!));
    }

    public static void SetShadowDepth(AvaloniaObject element, ShadowDepth value) => element.SetValue(ShadowDepthProperty, value);

    public static ShadowDepth GetShadowDepth(AvaloniaObject element) => element.GetValue(ShadowDepthProperty);

    private static BoxShadows ToBoxShadows(ShadowDepth depth)
    {
        var level = (int)depth;
        if (level == 0)
            return default;
        return new BoxShadows(new BoxShadow
        {
            OffsetY = level,
            Blur = level * 3,
            Color = Color.FromArgb((byte)(0x30 + level * 0x0C), 0, 0, 0),
        });
    }
}
