using System.Globalization;
using Avalonia.Data.Converters;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Entities;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// Values: a target group of the "move to group" menu and the scenario; a scenario can move only to
/// another group.
/// </summary>
public class MoveToGroupEnabledConverter : IMultiValueConverter
{
    public static MoveToGroupEnabledConverter EnableMoveToGroup { get; } = new();

    public object Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Count >= 2 && values[0] is GroupViewModel group && values[1] is PlayerTaskViewModel task && group.Id != task.GroupId;
}
