using System.Globalization;
using Avalonia.Data.Converters;
using Talneto.ControlX.UIClient.Utils;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// The name of a value format in the universe view's format list.
/// </summary>
public class DataFormatToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        DataFormat.Decimal => "DEC",
        DataFormat.Hex => "HEX",
        DataFormat.Percent => "%",
        _ => value?.ToString(),
    };

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
