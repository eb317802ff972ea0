using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Utils;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;

/// <summary>
/// One time of a job (its on or off time): a clock time, or an offset from sunset or sunrise,
/// and the actions it runs.
/// </summary>
public partial class TimeTableViewModel : ViewModelBase
{
    [Reactive] private TimeType _timeType;
    [Reactive] private string _timeText;

    public TimeTableViewModel(string headerKey, TimeTriggerDto trigger, ControlXService controlXService)
    {
        Header = LocalizationManager.Localizer[headerKey];
        _timeType = (TimeType)trigger.TimeType;
        _timeText = FormatTime(trigger.Time);
        Actions = new TriggerActionsViewModel(trigger.Actions, controlXService);

        Edited = Observable.Merge(
            this.WhenAnyValue(viewModel => viewModel.TimeType, viewModel => viewModel.TimeText).Select(_ => Unit.Default),
            Actions.Edited);
    }

    public string Header { get; }

    public TimeType[] TimeTypes { get; } = Enum.GetValues<TimeType>();

    public TriggerActionsViewModel Actions { get; }

    /// <summary>
    /// What is wrong with the time or its actions; filled by Validate.
    /// </summary>
    public ObservableCollection<string> Errors { get; } = new();

    public IObservable<Unit> Edited { get; }

    /// <summary>
    /// A clock time lies in one day; an offset from sunset or sunrise within 12 hours either way.
    /// Every action needs a topic.
    /// </summary>
    public bool Validate()
    {
        Errors.Clear();
        if (!TryParseTime(TimeText, out var time))
            Errors.Add($"Wrong time '{TimeText}', use hh:mm");
        else if (TimeType == TimeType.Time ? time < TimeSpan.Zero || time >= TimeSpan.FromDays(1) : time.Duration() >= TimeSpan.FromHours(12))
            Errors.Add($"Time '{TimeText}' is out of range");
        for (var i = 0; i < Actions.Actions.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(Actions.Actions[i].Topic))
                Errors.Add($"Action {i + 1} has no topic");
        }
        return Errors.Count == 0;
    }

    public TimeTriggerDto ToDto() => new()
    {
        TimeType = (int)TimeType,
        Time = TryParseTime(TimeText, out var time) ? time : TimeSpan.Zero,
        Actions = Actions.ToDto(),
    };

    public static string FormatTime(TimeSpan time) => (time < TimeSpan.Zero ? "-" : "") + time.Duration().ToString(@"hh\:mm");

    private static bool TryParseTime(string text, out TimeSpan time)
    {
        var trimmed = text.Trim();
        if (!TimeSpan.TryParseExact(trimmed.TrimStart('-'), [@"h\:mm", @"hh\:mm"], CultureInfo.InvariantCulture, out time))
            return false;
        if (trimmed.StartsWith('-'))
            time = time.Negate();
        return true;
    }
}
