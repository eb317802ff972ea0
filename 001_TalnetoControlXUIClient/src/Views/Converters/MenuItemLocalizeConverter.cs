using System.Globalization;
using Avalonia.Data.Converters;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Turns a theme or language name ("DarkTheme", "en-US") into its menu text in the current
/// language.
/// </summary>
public class MenuItemLocalizeConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string key ? LocalizationManager.Localizer[key] : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
