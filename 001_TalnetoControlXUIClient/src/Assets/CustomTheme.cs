/*
 * Adds a CornerRadius styled property to CustomTheme and an ExtraSetup step that points
 * customDictionary at the CustomTheme.axaml resource file.
 */
using Avalonia;
using Avalonia.Markup.Xaml.Styling;

using Material.Icons;
using Material.Icons.Avalonia;
using Material.Styles.Themes;

namespace Talneto.ControlX.UIClient.Assets;

public partial class CustomTheme
{
    public void ExtraSetup()
    {
        this.customDictionary = new ResourceInclude(new System.Uri("avares://ControlX.UIClient/Assets/CustomTheme.axaml"))
        {
            Source = new System.Uri("avares://ControlX.UIClient/Assets/CustomTheme.axaml")
        };
    }
    /// <summary>
    /// Registered on CustomTheme with 5 as its default, so reads return 5 until a value is set.
    /// </summary>
    public static readonly StyledProperty<double> CornerRadiusProperty =
        AvaloniaProperty.Register<CustomTheme, double>(nameof(CornerRadius), 5d);

    public double CornerRadius
    {
        get => GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }
}
