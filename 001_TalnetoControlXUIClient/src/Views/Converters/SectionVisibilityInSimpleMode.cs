using System.Globalization;
using Avalonia.Data.Converters;
using Talneto.ControlX.UIClient.ViewModels;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Values: the item and the text "True"/"False" of the simple-mode flag (the hidden fict text).
/// In simple mode only sections marked IsSimple stay; any other item always stays.
/// </summary>
public class SectionVisibilityInSimpleMode : IMultiValueConverter
{
    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count < 2 || values[0] is not ServiceSection section
        || !bool.TryParse(values[1] as string, out var isSimpleMode) || !isSimpleMode || section.IsSimple;
}
