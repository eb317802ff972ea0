using System.Globalization;
using Avalonia.Data.Converters;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Values: the selected section and the controller's busy flag; the section content is enabled
/// while the controller is not busy.
/// </summary>
public class BusyToEnabledConverter : IMultiValueConverter
{
    public static BusyToEnabledConverter Instance { get; } = new();

    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count < 2 || values[1] is not true;
}
