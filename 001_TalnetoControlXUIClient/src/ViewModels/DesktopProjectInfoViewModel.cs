using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The loaded project as the dashboard shows it: name, date, fps and totals, and the object's
/// coordinates and description, which the user edits, undoes and saves. The edit fields follow the
/// controller's project while they are not edited.
/// </summary>
public partial class DesktopProjectInfoViewModel : ViewModelBase, IDisposable
{
    private readonly ControlXService _service;
    private readonly CompositeDisposable _subscriptions = new();

    [Reactive] private ProjectDto? _project;
    [Reactive] private string _coordinates = string.Empty;
    [Reactive] private string _description = string.Empty;
    [Reactive] private bool _isBusy;

    public DesktopProjectInfoViewModel(ControlXService service)
    {
        _service = service;
        UiEvents.OnUi<ProjectDto?>(h => service.ProjectsChanged += h, h => service.ProjectsChanged -= h, OnProjectChanged)
            .DisposeWith(_subscriptions);
        UiEvents.OnUi<bool>(h => service.BusyStateChanged += h, h => service.BusyStateChanged -= h, busy => IsBusy = busy)
            .DisposeWith(_subscriptions);
        IsBusy = service.BusyState;
        OnProjectChanged(service.CurrentProject);

        CoordinatesChanged = this.WhenAnyValue(x => x.Coordinates, x => x.Project, (text, project) => text != (project?.Coordinates ?? string.Empty));
        DescriptionChanged = this.WhenAnyValue(x => x.Description, x => x.Project, (text, project) => text != (project?.Description ?? string.Empty));
        IsIdle = this.WhenAnyValue(x => x.IsBusy, busy => !busy);
        CanSave = Observable.CombineLatest(CoordinatesChanged, DescriptionChanged, IsIdle,
            (coordinatesChanged, descriptionChanged, idle) => (coordinatesChanged || descriptionChanged) && idle);
    }

    public IObservable<bool> CoordinatesChanged { get; }

    public IObservable<bool> DescriptionChanged { get; }

    /// <summary>
    /// The controller is not busy, so commands can go to it.
    /// </summary>
    public IObservable<bool> IsIdle { get; }

    public IObservable<bool> CanSave { get; }

    /// <summary>
    /// Opens a URI; by default the platform launcher of the main window. Tests put their own here.
    /// </summary>
    public Func<Uri, Task> Launch { get; set; } = LaunchWithPlatform;

    /// <summary>
    /// The map page for the coordinates: "lat,lon" as a marker, any other text as a search.
    /// </summary>
    public static Uri BuildMapUri(string coordinates)
    {
        var parts = coordinates.Split(',', StringSplitOptions.TrimEntries);
        if (parts.Length == 2
            && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
            && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
        {
            var at = $"{lat.ToString(CultureInfo.InvariantCulture)}/{lon.ToString(CultureInfo.InvariantCulture)}";
            return new Uri($"https://www.openstreetmap.org/?mlat={lat.ToString(CultureInfo.InvariantCulture)}&mlon={lon.ToString(CultureInfo.InvariantCulture)}#map=16/{at}");
        }
        return new Uri($"https://www.openstreetmap.org/search?query={Uri.EscapeDataString(coordinates)}");
    }

    public void Dispose() => _subscriptions.Dispose();

    [ReactiveCommand]
    private void UndoCoordinates() => Coordinates = Project?.Coordinates ?? string.Empty;

    [ReactiveCommand]
    private void UndoDescription() => Description = Project?.Description ?? string.Empty;

    [ReactiveCommand]
    private async Task OpenInBrowser()
    {
        if (!string.IsNullOrWhiteSpace(Coordinates))
            await Launch(BuildMapUri(Coordinates));
    }

    /// <summary>
    /// Sends the fields that differ from the project; the controller re-publishes the project.
    /// </summary>
    [ReactiveCommand(CanExecute = nameof(CanSave))]
    private async Task SaveChanges()
    {
        if (Coordinates != (Project?.Coordinates ?? string.Empty))
            await _service.SetCoordinates(Coordinates);
        if (Description != (Project?.Description ?? string.Empty))
            await _service.SetDescription(Description);
    }

    /// <summary>
    /// A field still showing the old project's value takes the new one; an edited field keeps the edit.
    /// </summary>
    private void OnProjectChanged(ProjectDto? project)
    {
        if (Coordinates == (Project?.Coordinates ?? string.Empty))
            Coordinates = project?.Coordinates ?? string.Empty;
        if (Description == (Project?.Description ?? string.Empty))
            Description = project?.Description ?? string.Empty;
        Project = project;
    }

    private static async Task LaunchWithPlatform(Uri uri)
    {
        var window = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
        if (TopLevel.GetTopLevel(window) is { } topLevel)
            await topLevel.Launcher.LaunchUriAsync(uri);
    }
}
