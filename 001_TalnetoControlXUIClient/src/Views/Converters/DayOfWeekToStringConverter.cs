using System.Globalization;
using Avalonia.Data.Converters;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// A day of the week as its short name in the current UI language (resource "WeekDayConverter").
/// </summary>
public class DayOfWeekToStringConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is DayOfWeek day ? CultureInfo.CurrentUICulture.DateTimeFormat.GetAbbreviatedDayName(day) : value;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
