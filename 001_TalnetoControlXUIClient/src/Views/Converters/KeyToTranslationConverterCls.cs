using System.Globalization;
using Avalonia.Data.Converters;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Translates a localization key into its text in the current language (resource
/// "KeyToTranslationConverter").
/// </summary>
public class KeyToTranslationConverterCls : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string key ? LocalizationManager.Localizer[key] : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
