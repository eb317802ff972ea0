using Avalonia.Markup.Xaml.Styling;
using Avalonia.Styling;

namespace Talneto.ControlX.UIClient.Assets;

/// <summary>
/// The other half of CustomTheme: a Styles object whose extra resources ExtraSetup loads from
/// Assets/CustomTheme.axaml.
/// </summary>
public partial class CustomTheme : Styles
{
    private ResourceInclude? customDictionary;
}
