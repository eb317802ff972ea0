using System.Collections.ObjectModel;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.ViewModels.Sections;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The dashboard: the groups and their scenarios as the main card, the scenarios that play now
/// (level above 0) with their 0/100 buttons, and the project info.
/// </summary>
public class DashboardViewModel : ServiceSection
{
    private readonly ActionsSectionViewModel _actions;
    private readonly IDisposable _changedSubscription;

    protected override string _headerKey { get; set; } = "Dashboard";

    public DashboardViewModel(ControlXService service)
    {
        IsSimple = true;
        _actions = new ActionsSectionViewModel(service);
        ProjectInfo = new DesktopProjectInfoViewModel(service);
        _changedSubscription = _actions.Changed.Subscribe(_ => UpdateWorkingScenarios());
        UpdateWorkingScenarios();
    }

    /// <summary>
    /// The main card, shown through the view locator: the groups and their scenarios.
    /// </summary>
    public object MainContent => _actions;

    public ObservableCollection<PlayerTaskViewModel> WorkingScenarios { get; } = new();

    public DesktopProjectInfoViewModel ProjectInfo { get; }

    public override void Deactivate()
    {
        base.Deactivate();
        _changedSubscription.Dispose();
        _actions.Deactivate();
        ProjectInfo.Dispose();
    }

    /// <summary>
    /// Keeps the rows that still play, in group and scenario order, without rebuilding the others.
    /// </summary>
    private void UpdateWorkingScenarios()
    {
        var playing = _actions.Groups.SelectMany(g => g.PlayerTasks).Where(t => t.Level > 0).ToList();
        for (var i = WorkingScenarios.Count - 1; i >= 0; i--)
            if (!playing.Contains(WorkingScenarios[i]))
                WorkingScenarios.RemoveAt(i);
        for (var i = 0; i < playing.Count; i++)
        {
            var index = WorkingScenarios.IndexOf(playing[i]);
            if (index < 0)
                WorkingScenarios.Insert(i, playing[i]);
            else if (index != i)
                WorkingScenarios.Move(index, i);
        }
    }
}
