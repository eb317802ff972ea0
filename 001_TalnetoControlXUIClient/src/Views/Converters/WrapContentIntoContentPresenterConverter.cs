using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data.Converters;

using System;
using System.Globalization;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// The wrap content into content presenter converter.
/// </summary>
public class WrapContentIntoContentPresenterConverter : IValueConverter
{
    /// <summary>
    /// The static instance ready-to-use.
    /// </summary>
    public static readonly WrapContentIntoContentPresenterConverter Instance = new();

    /// <inheritdoc />
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // A new presenter is created on every conversion, so the same control is never shared. A
        // null value gives a presenter with empty content.
        var presenter = new ContentPresenter
        {
            Content = value
        };
        // ConvertBack throws, so this converter works only in one-way bindings.
        return presenter;
    }

    /// <inheritdoc />
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
