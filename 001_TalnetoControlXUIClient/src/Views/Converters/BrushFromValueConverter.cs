using System.Globalization;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Gives <see cref="OnBrush"/> for a set (non-zero) value and <see cref="OffBrush"/> otherwise;
/// <see cref="IsHighlighted"/> tells the same as a bool.
/// </summary>
public class BrushFromValueConverter : IValueConverter
{
    public static readonly IValueConverter IsHighlighted =
        new FuncValueConverter<object?, bool>(IsSet);

    public IBrush? OffBrush { get; set; }

    public IBrush? OnBrush { get; set; }

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        IsSet(value) ? OnBrush : OffBrush;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();

    private static bool IsSet(object? value) =>
        value is not null && System.Convert.ToDecimal(value, CultureInfo.InvariantCulture) != 0;
}
