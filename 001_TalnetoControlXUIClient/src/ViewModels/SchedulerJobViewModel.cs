/*
 * Holds one scheduler job for display and editing. Update copies a SchedulerJobDto into the
 * fields, the day items and two TimeTableViewModel instances, and ToDto builds a DTO back from
 * them. A merged stream of the name, both date texts, the day selections and both time tables'
 * Edited streams calls Validate on each change. Validate fills Errors and pushes into two
 * BehaviorSubject flags, which are exposed as IsDaysValid and IsValid. IsValid gates Save, which
 * sends the DTO through the service and then closes the editor; Copy goes through ToDto, so an
 * edit works on a separate instance.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// A scheduler job: shown as a card, and edited (as a copy) in SchedulerJobView. Dates are
/// edited as text, "yyyy-MM-dd" separated by commas.
/// </summary>
public partial class SchedulerJobViewModel : JobViewModel
{
    /// <summary>
    /// Dates are written and read in exactly this form under the invariant culture, whatever the
    /// user's language.
    /// </summary>
    private const string DateFormat = "yyyy-MM-dd";

    private readonly ControlXService _controlXService;
    /// <summary>
    /// Both flags start false. The first Validate, run when the constructor subscribes, replaces
    /// them.
    /// </summary>
    private readonly BehaviorSubject<bool> _isDaysValid = new(false);
    private readonly BehaviorSubject<bool> _isValid = new(false);

    [Reactive] private string _includeDates = string.Empty;
    [Reactive] private string _excludeDates = string.Empty;
    [Reactive] private string _topic = string.Empty;
    [Reactive] private IReadOnlyList<string> _topics = [];
    [Reactive] private TimeTriggerDto _onTime = new();
    [Reactive] private TimeTriggerDto _offTime = new();
    [Reactive] private TimeTableViewModel _onTimes;
    [Reactive] private TimeTableViewModel _offTimes;

    public SchedulerJobViewModel(SchedulerJobDto dto, ControlXService controlXService)
    {
        _controlXService = controlXService;
        // Monday first, as the week is written in most of the world.
        Days = new ObservableCollection<DayItemViewModel>(Enumerable.Range(1, 7).Select(day => new DayItemViewModel((DayOfWeek)(day % 7))));
        // Built here so that both tables exist before Update runs, which then replaces them with
        // fresh ones from the same DTO.
        _onTimes = new TimeTableViewModel("OnTime", dto.OnTime, controlXService);
        _offTimes = new TimeTableViewModel("OffTime", dto.OffTime, controlXService);
        // Update fills every member before the checks are subscribed, so the first validation
        // already sees the DTO's values.
        Update(dto);

        // DistinctUntilChanged passes on only real changes, so repeated validations with the same
        // result do not re-raise them.
        IsDaysValid = _isDaysValid.DistinctUntilChanged();
        IsValid = _isValid.DistinctUntilChanged();

        // Everything the checks read; the times are re-subscribed when Update replaces them.
        Observable.Merge(
                this.WhenAnyValue(viewModel => viewModel.Name, viewModel => viewModel.IncludeDates, viewModel => viewModel.ExcludeDates).Select(_ => Unit.Default),
                Days.Select(day => day.WhenAnyValue(item => item.IsSelected)).Merge().Select(_ => Unit.Default),
                Observable.Switch(this.WhenAnyValue(viewModel => viewModel.OnTimes, viewModel => viewModel.OffTimes,
                    (onTimes, offTimes) => Observable.Merge(onTimes.Edited, offTimes.Edited).StartWith(Unit.Default))))
            .Subscribe(_ => Validate());
    }

    public ObservableCollection<DayItemViewModel> Days { get; }

    public IObservable<bool> IsDaysValid { get; }

    public IObservable<bool> IsValid { get; }

    /// <summary>
    /// What is wrong with the job itself; the times keep their own lists.
    /// </summary>
    public ObservableCollection<string> Errors { get; } = new();

    /// <summary>
    /// Reads through the current OnTimes, which Update replaces; for that reason Update raises this
    /// property by hand.
    /// </summary>
    public ObservableCollection<string> OnErrors => OnTimes.Errors;

    public ObservableCollection<string> OffErrors => OffTimes.Errors;

    /// <summary>
    /// Sets every member from the DTO, Order and IsEnabled included, and rebuilds the times.
    /// </summary>
    public override void Update(JobDto jobDto)
    {
        base.Update(jobDto);
        // The base members come from any JobDto; the rest only from a SchedulerJobDto, otherwise
        // the method stops after the base update.
        if (jobDto is not SchedulerJobDto dto)
            return;

        Order = dto.Order;
        IsEnabled = dto.IsEnabled;
        // A day is selected only if the DTO lists it; for example, DTO days Monday and Friday
        // leave the other five cleared.
        foreach (var day in Days)
            day.IsSelected = dto.Days.Contains(day.Day);
        IncludeDates = FormatDates(dto.IncludeDates);
        ExcludeDates = FormatDates(dto.ExcludeDates);
        OnTime = dto.OnTime;
        OffTime = dto.OffTime;
        // New tables replace the old ones. The Switch in the constructor then follows their Edited
        // streams and drops the old ones.
        OnTimes = new TimeTableViewModel("OnTime", dto.OnTime, _controlXService);
        OffTimes = new TimeTableViewModel("OffTime", dto.OffTime, _controlXService);
        this.RaisePropertyChanged(nameof(OnErrors));
        this.RaisePropertyChanged(nameof(OffErrors));
        // Topics are the distinct topics of both times' actions, in the order they first appear.
        // Topic is the first on-action's topic, or empty when there is none.
        Topics = dto.OnTime.Actions.Concat(dto.OffTime.Actions).Select(action => action.Topic).Distinct().ToList();
        Topic = dto.OnTime.Actions.FirstOrDefault()?.Topic ?? string.Empty;
    }

    /// <summary>
    /// A full copy, for editing without touching this job until the edit is saved.
    /// </summary>
    public override JobViewModel Copy() => new SchedulerJobViewModel(ToDto(), _controlXService);

    /// <summary>
    /// A date text that does not parse gives an empty list here rather than an error. Save can only
    /// run after Validate found both texts parse.
    /// </summary>
    public SchedulerJobDto ToDto() => new()
    {
        JobId = JobId,
        Name = Name,
        Order = Order,
        IsEnabled = IsEnabled,
        Days = Days.Where(day => day.IsSelected).Select(day => day.Day).ToList(),
        IncludeDates = TryParseDates(IncludeDates, out var include, out _) ? include : [],
        ExcludeDates = TryParseDates(ExcludeDates, out var exclude, out _) ? exclude : [],
        OnTime = OnTimes.ToDto(),
        OffTime = OffTimes.ToDto(),
    };

    [ReactiveCommand]
    private void ClearDays()
    {
        foreach (var day in Days)
            day.IsSelected = false;
    }

    /// <summary>
    /// Save stays disabled until the latest validation has passed.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(IsValid))]
    private async Task Save()
    {
        await _controlXService.AddOrUpdateJob(ToDto());
        // The editor closes only after the service call has finished.
        RequestClose();
    }

    [ReactiveCommand]
    private void Cancel() => RequestClose();

    /// <summary>
    /// A job needs a name and at least one day; its dates must read as dates.
    /// </summary>
    private void Validate()
    {
        Errors.Clear();
        if (string.IsNullOrWhiteSpace(Name))
            Errors.Add("The job has no name");
        // Feeds both the "no day" error and IsDaysValid.
        var isDaysValid = Days.Any(day => day.IsSelected);
        if (!isDaysValid)
            Errors.Add("No day is selected");
        if (!TryParseDates(IncludeDates, out _, out var wrongInclude))
            Errors.Add($"Wrong included date '{wrongInclude}', use {DateFormat}");
        if (!TryParseDates(ExcludeDates, out _, out var wrongExclude))
            Errors.Add($"Wrong excluded date '{wrongExclude}', use {DateFormat}");
        // Both tables are always validated, even when the job already has errors, so each
        // refreshes its own error list.
        var isOnValid = OnTimes.Validate();
        var isOffValid = OffTimes.Validate();

        _isDaysValid.OnNext(isDaysValid);
        // The job is valid only with no job errors and both time tables valid.
        _isValid.OnNext(Errors.Count == 0 && isOnValid && isOffValid);
    }

    /// <summary>
    /// Joins with a comma and a space; TryParseDates reads this text back.
    /// </summary>
    private static string FormatDates(IEnumerable<DateOnly> dates) =>
        string.Join(", ", dates.Select(date => date.ToString(DateFormat, CultureInfo.InvariantCulture)));

    private static bool TryParseDates(string text, out List<DateOnly> dates, out string? wrong)
    {
        dates = [];
        wrong = null;
        // Splits on commas, semicolons and spaces and drops the empty parts, so "a, b" gives two
        // parts. Empty text gives an empty list and true.
        foreach (var part in text.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries))
        {
            if (!DateOnly.TryParseExact(part, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
            {
                // Parsing stops at the first bad part, which is handed out for the error text;
                // dates keeps only the parts before it.
                wrong = part;
                return false;
            }
            dates.Add(date);
        }
        return true;
    }
}
