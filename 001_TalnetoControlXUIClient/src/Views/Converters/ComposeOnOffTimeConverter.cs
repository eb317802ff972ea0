using System.Globalization;
using Avalonia.Data.Converters;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Utils;
using Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// The text of a job's on or off time: "18:30", or "Sunset +00:30" / "Sunrise -00:15" for an
/// offset from sunset or sunrise. A TimeType alone gives its name.
/// </summary>
public class ComposeOnOffTimeConverter : IValueConverter
{
    public static IValueConverter Instance { get; } = new ComposeOnOffTimeConverter();

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        TimeTriggerDto { TimeType: (int)TimeType.Time } trigger => TimeTableViewModel.FormatTime(trigger.Time),
        TimeTriggerDto trigger => $"{LocalizationManager.Localizer[((TimeType)trigger.TimeType).ToString()]} "
                                  + (trigger.Time < TimeSpan.Zero ? "" : "+") + TimeTableViewModel.FormatTime(trigger.Time),
        TimeType timeType => LocalizationManager.Localizer[timeType.ToString()],
        _ => value,
    };

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
