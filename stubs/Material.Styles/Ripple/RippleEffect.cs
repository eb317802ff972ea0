// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;

namespace Material.Ripple;

/// <summary>A content control that flashes RippleFill over its content while pressed (template in Themes/MaterialControls.axaml).</summary>
public class RippleEffect : ContentControl
{
    public static readonly StyledProperty<IBrush?> RippleFillProperty =
        AvaloniaProperty.Register<RippleEffect, IBrush?>(nameof(RippleFill));

    public RippleEffect()
    {
        AddHandler(PointerPressedEvent, (_, _) => PseudoClasses.Set(":pressed", true), RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
        AddHandler(PointerReleasedEvent, (_, _) => PseudoClasses.Set(":pressed", false), RoutingStrategies.Tunnel | RoutingStrategies.Bubble, true);
        AddHandler(PointerCaptureLostEvent, (_, _) => PseudoClasses.Set(":pressed", false), RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
    }

    public IBrush? RippleFill
    {
        get => GetValue(RippleFillProperty);
        set => SetValue(RippleFillProperty, value);
    }
}
