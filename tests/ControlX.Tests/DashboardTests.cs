/*
 * Checks DashboardViewModel, built over the session's Service, against the project and scenario
 * groups that Host holds. LoadedDashboard waits until the project and exactly two running
 * scenarios have arrived, and every test needs both before it reads anything. Edits are made by
 * setting ProjectInfo properties and running its commands. Flags such as CanSave are read from
 * their observables with FirstAsync. Changes from outside the dashboard go straight through
 * Service, and the last test renders the view model in a window to check what it shows.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views;

namespace ControlX.Tests;

/// <summary>The Dashboard against the stand-in: project info, its edits, and the scenarios that play.</summary>
public class DashboardTests : StandInSession
{
    /// <summary>A dashboard that shows the stand-in's project and both playing scenarios.</summary>
    private async Task<DashboardViewModel> LoadedDashboard()
    {
        var dashboard = new DashboardViewModel(Service);
        // The project and the scenarios load separately, so waiting on the project alone could
        // return while the scenario list is still empty or partly filled.
        await TestWait.Until(() => dashboard.ProjectInfo.Project != null && dashboard.WorkingScenarios.Count == 2);
        return dashboard;
    }

    [AvaloniaFact]
    public async Task Project_info_shows_the_stand_ins_project()
    {
        var info = (await LoadedDashboard()).ProjectInfo;
        var project = Host.Project.Project;

        Assert.Equal(project.Name, info.Project!.Name);
        // The frame rate is checked against the literal 40 rather than Host's value, so this
        // assert also pins what Host serves.
        Assert.Equal(40, info.Project.Fps);
        Assert.Equal(project.TotalLamps, info.Project.TotalLamps);
        Assert.Equal(project.TotalScenarios, info.Project.TotalScenarios);
        Assert.Equal(project.Coordinates, info.Coordinates);
        Assert.Equal(project.Description, info.Description);
        // With nothing edited, nothing can be saved and the project info reports idle.
        Assert.False(await info.CanSave.FirstAsync());
        Assert.False(await info.DescriptionChanged.FirstAsync());
        Assert.True(await info.IsIdle.FirstAsync());
    }

    [AvaloniaFact]
    public async Task Saving_an_edited_description_round_trips()
    {
        var info = (await LoadedDashboard()).ProjectInfo;

        info.Description = "Lights of the town hall";
        // Setting the property alone marks the description as changed and enables saving, before
        // any command runs.
        Assert.True(await info.DescriptionChanged.FirstAsync());
        Assert.True(await info.CanSave.FirstAsync());
        await info.SaveChangesCommand.Execute();

        // The save reaches Host and the updated project comes back asynchronously, so waiting for
        // it lets the flag checks below see the state after the round trip.
        await TestWait.Until(() => info.Project!.Description == "Lights of the town hall");
        Assert.Equal("Lights of the town hall", Host.Project.Project.Description);
        // Once the returned project holds the edited text, the edit no longer counts as a change,
        // so Save turns off again.
        Assert.False(await info.DescriptionChanged.FirstAsync());
        Assert.False(await info.CanSave.FirstAsync());
    }

    [AvaloniaFact]
    public async Task Saving_edited_coordinates_round_trips_and_leaves_the_description()
    {
        var info = (await LoadedDashboard()).ProjectInfo;
        // Captured before the save, to show that saving the coordinates leaves the description as
        // it was.
        var description = Host.Project.Project.Description;

        info.Coordinates = "48.2082,16.3738";
        await info.SaveChangesCommand.Execute();

        await TestWait.Until(() => info.Project!.Coordinates == "48.2082,16.3738");
        Assert.Equal("48.2082,16.3738", Host.Project.Project.Coordinates);
        Assert.Equal(description, info.Description);
        Assert.False(await info.CoordinatesChanged.FirstAsync());
    }

    [AvaloniaFact]
    public async Task Undo_restores_the_projects_values()
    {
        var info = (await LoadedDashboard()).ProjectInfo;
        var project = Host.Project.Project;

        info.Coordinates = "somewhere";
        info.Description = "draft";
        await info.UndoCoordinatesCommand.Execute();
        await info.UndoDescriptionCommand.Execute();

        Assert.Equal(project.Coordinates, info.Coordinates);
        Assert.Equal(project.Description, info.Description);
        // Both fields have their own undo, and with both undone nothing differs from the project,
        // so Save is off.
        Assert.False(await info.CanSave.FirstAsync());
    }

    [AvaloniaFact]
    public async Task An_edit_is_kept_when_the_project_changes_on_the_controller()
    {
        var info = (await LoadedDashboard()).ProjectInfo;

        info.Description = "draft";
        // The change goes through Service directly, as if it were made elsewhere, not through the
        // dashboard's fields.
        await Service.SetCoordinates("1,2");
        await TestWait.Until(() => info.Project!.Coordinates == "1,2");

        // The coordinates had no local edit, so they follow the new project value, while the
        // unsaved description draft survives and still counts as changed.
        Assert.Equal("1,2", info.Coordinates);
        Assert.Equal("draft", info.Description);
        Assert.True(await info.DescriptionChanged.FirstAsync());
    }

    [AvaloniaFact]
    public async Task Open_in_browser_opens_a_map_of_the_coordinates()
    {
        var info = (await LoadedDashboard()).ProjectInfo;
        var opened = new List<Uri>();
        // The launcher is swapped for a recorder, so the command opens no browser and the test can
        // read the URIs it builds.
        info.Launch = uri =>
        {
            opened.Add(uri);
            return Task.CompletedTask;
        };

        info.Coordinates = "50.0755, 14.4378";
        await info.OpenInBrowserCommand.Execute();
        info.Coordinates = "Prague castle";
        await info.OpenInBrowserCommand.Execute();

        // A "lat, lon" pair, space included, becomes a map link with mlat and mlon plus a zoom 16
        // fragment. Text that is not a pair becomes a search with the text percent-encoded, a
        // space turning into %20.
        Assert.Equal("https://www.openstreetmap.org/?mlat=50.0755&mlon=14.4378#map=16/50.0755/14.4378", opened[0].AbsoluteUri);
        Assert.Equal("https://www.openstreetmap.org/search?query=Prague%20castle", opened[1].AbsoluteUri);
    }

    [AvaloniaFact]
    public async Task A_running_scenario_is_listed_and_set_zero_turns_it_off()
    {
        var dashboard = await LoadedDashboard();
        Assert.Equal(["Rainbow", "Sparkle"], dashboard.WorkingScenarios.Select(t => t.Name));

        await dashboard.WorkingScenarios[0].SetZeroCommand.Execute();

        await TestWait.Until(() => dashboard.WorkingScenarios.Count == 1);
        Assert.Equal("Sparkle", dashboard.WorkingScenarios[0].Name);
        // The first group's second action on Host, the one the Rainbow row stood for, now has
        // level 0.
        Assert.Equal(0, Host.Groups.Groups[0].Actions[1].Level);
    }

    [AvaloniaFact]
    public async Task A_scenario_switched_on_elsewhere_joins_in_group_order()
    {
        var dashboard = await LoadedDashboard();

        // Sent through Service as if another client switched the scenario on.
        await Service.Update(new DmxPlayerTaskDto { GroupId = 1, Idx = 3, Level = 100 });

        await TestWait.Until(() => dashboard.WorkingScenarios.Count == 3);
        // The new Strobe row lands between the two rows already shown rather than at the end of
        // the list.
        Assert.Equal(["Rainbow", "Strobe", "Sparkle"], dashboard.WorkingScenarios.Select(t => t.Name));
    }

    [AvaloniaFact]
    public async Task The_dashboard_view_loads_with_the_project_and_working_scenarios()
    {
        var dashboard = await LoadedDashboard();
        var window = Show(dashboard, 1280, 800);

        Assert.Single(window.GetVisualDescendants().OfType<DesktopDashboardView>());
        var info = window.GetVisualDescendants().OfType<DesktopProjectInfo>().Single();
        Assert.Same(dashboard.ProjectInfo, info.DataContext);
        Assert.Single(window.GetVisualDescendants().OfType<ActionSectionView>());
        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(Host.Project.Project.Name, texts);
        // The ItemsControl is found by reference to the very collection the view model holds.
        var working = window.GetVisualDescendants().OfType<ItemsControl>().Single(i => i.ItemsSource == dashboard.WorkingScenarios);
        var rowTexts = working.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        // Rows render in list order, each as its name followed by three numbers, for example
        // Rainbow then 100, 0 and 100.
        Assert.Equal(["Rainbow", "100", "0", "100", "Sparkle", "60", "0", "100"], rowTexts);
        var boxes = info.GetVisualDescendants().OfType<TextBox>().Select(t => t.Text).ToList();
        Assert.Contains(Host.Project.Project.Description, boxes);
        // Closed so the window does not stay open into later tests, which share one app.
        window.Close();
    }
}
