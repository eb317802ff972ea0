namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Turns a theme or language name ("DarkTheme", "en-US") into its menu text in the current
/// language, as KeyToTranslationConverterCls does for any key.
/// </summary>
public class MenuItemLocalizeConverter : KeyToTranslationConverterCls
{
}
