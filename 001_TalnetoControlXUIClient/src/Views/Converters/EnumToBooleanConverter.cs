using System.Globalization;
using Avalonia.Data;
using Avalonia.Data.Converters;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Checks a radio button when the bound enum value equals the converter parameter; checking it
/// sets the value to the parameter, and unchecking leaves the value alone.
/// </summary>
public class EnumToBooleanConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is not null && value.Equals(parameter);

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? parameter : BindingOperations.DoNothing;
}
