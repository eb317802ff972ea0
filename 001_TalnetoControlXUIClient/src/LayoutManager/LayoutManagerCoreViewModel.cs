/*
 * Keeps window and panel layout values in one shared reactive object that views bind to, and
 * persists them. The private constructor loads stored settings into the reactive properties, then
 * watches two groups of them. After a 500 ms pause in changes within a group, SaveLayout copies
 * every property back into the same settings object and stores it under one key.
 */
using System.Reactive.Linq;
using Avalonia;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.LayoutManager;

public partial class LayoutManagerCoreViewModel : ReactiveObject
{
    /// <summary>
    /// Created when the type is first used, so stored values are loaded before any binding reads
    /// them.
    /// </summary>
    public static LayoutManagerCoreViewModel Instance { get; } = new();

    /// <summary>
    /// Loaded once at construction and reused by every save, so each save overwrites the same
    /// stored record.
    /// </summary>
    private LayoutSettings _layoutSettings;

    [Reactive] private double _scenariosHeight;
    [Reactive] private double _scenariosWidth;
    [Reactive] private double _projectInfoWidth;
    [Reactive] private double _schedulerHistoryWidth;
    [Reactive] private double _schedulerHistoryCurrentHeight;
    [Reactive] private bool _isSimpleMode;
    [Reactive] private bool _isMaximized;
    /// <summary>
    /// LoadLayout always assigns Size and Location from the settings, which replaces these initial
    /// values.
    /// </summary>
    [Reactive] private Size _size = new(700, 500);
    [Reactive] private PixelPoint _location = new(200, 2000);
    [Reactive] private bool _isLeftSideOpen;

    private LayoutManagerCoreViewModel()
    {
        LoadLayout();

        // WhenAnyValue emits the current values at once, so a save also follows about 500 ms after
        // construction. Throttle waits for a 500 ms pause, so a splitter drag writes once, after
        // it stops.
        this.WhenAnyValue(
                viewModel => viewModel.ScenariosHeight,
                viewModel => viewModel.ScenariosWidth,
                viewModel => viewModel.ProjectInfoWidth,
                viewModel => viewModel.SchedulerHistoryWidth,
                viewModel => viewModel.SchedulerHistoryCurrentHeight,
                viewModel => viewModel.IsSimpleMode,
                viewModel => viewModel.IsLeftSideOpen)
            .Throttle(TimeSpan.FromMilliseconds(500))
            .Do(_ => SaveLayout())
            .Subscribe();

        // Window geometry is watched separately, but both streams call the same SaveLayout, which
        // always writes all properties.
        this.WhenAnyValue(
                viewModel => viewModel.Location,
                viewModel => viewModel.Size,
                viewModel => viewModel.IsMaximized)
            .Throttle(TimeSpan.FromMilliseconds(500))
            .Do(_ => SaveLayout())
            .Subscribe();
    }

    private void SaveLayout()
    {
        if (_layoutSettings == null)
        {
            return;
        }

        _layoutSettings.ScenarioWidth = ScenariosWidth;
        _layoutSettings.ScenarioHeight = ScenariosHeight;
        _layoutSettings.ProjectInfoWidth = ProjectInfoWidth;
        _layoutSettings.SchedulerHistoryWidth = SchedulerHistoryWidth;
        _layoutSettings.SchedulerHistoryCurrentHeight = SchedulerHistoryCurrentHeight;
        _layoutSettings.IsSimpleMode = IsSimpleMode;
        _layoutSettings.WindowX = Location.X;
        _layoutSettings.WindowY = Location.Y;
        // The cast truncates fractional sizes; for example, a width of 700.8 is stored as 700.
        _layoutSettings.WindowWidth = (int)Size.Width;
        _layoutSettings.WindowHeight = (int)Size.Height;
        _layoutSettings.IsMaximized = IsMaximized;
        _layoutSettings.IsLeftSideOpen = IsLeftSideOpen;

        LayoutStorage.SaveObject(_layoutSettings, LayoutSettings.LayoutSettingsKey);
    }

    private void LoadLayout()
    {
        _layoutSettings = LayoutStorage.LoadObject(LayoutSettings.LayoutSettingsKey);
        // With nothing stored, a new object gives scenarios a size of 300 by 250 and the window
        // 700 by 600 at (100, 100). The other panel sizes stay 0.
        _layoutSettings ??= new LayoutSettings { ScenarioHeight = 250, ScenarioWidth = 300 };
        ScenariosHeight = _layoutSettings.ScenarioHeight;
        ScenariosWidth = _layoutSettings.ScenarioWidth;
        ProjectInfoWidth = _layoutSettings.ProjectInfoWidth;
        SchedulerHistoryWidth = _layoutSettings.SchedulerHistoryWidth;
        SchedulerHistoryCurrentHeight = _layoutSettings.SchedulerHistoryCurrentHeight;
        IsSimpleMode = _layoutSettings.IsSimpleMode;
        IsMaximized = _layoutSettings.IsMaximized;
        Size = new Size(_layoutSettings.WindowWidth, _layoutSettings.WindowHeight);
        Location = new PixelPoint(_layoutSettings.WindowX, _layoutSettings.WindowY);
        IsLeftSideOpen = _layoutSettings.IsLeftSideOpen;
    }
}
