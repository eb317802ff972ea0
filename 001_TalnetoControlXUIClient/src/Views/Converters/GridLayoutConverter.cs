using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// A stored pane size (pixels) to a grid row or column size and back, so a splitter's drag is kept
/// by the layout manager.
/// </summary>
public class GridLayoutConverter : IValueConverter
{
    public static GridLayoutConverter Instance { get; } = new();

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is double size ? new GridLength(size, GridUnitType.Pixel) : GridLength.Auto;

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is GridLength length ? length.Value : 0d;
}
