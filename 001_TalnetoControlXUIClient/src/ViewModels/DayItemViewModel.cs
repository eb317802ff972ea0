using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// One day of the week of a scheduler job; IsSelected when the job runs on that day.
/// </summary>
public partial class DayItemViewModel(DayOfWeek day) : ViewModelBase
{
    public DayOfWeek Day { get; } = day;

    [Reactive] private bool _isSelected;
}
