using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Entities;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Converters;

namespace ControlX.Tests;

/// <summary>The Actions section against the stand-in's groups (Facade, Roof, Garden) through the real view models.</summary>
public class ActionsTests : StandInSession
{
    /// <summary>A section that shows all the stand-in's groups with their scenarios.</summary>
    private async Task<ActionsSectionViewModel> LoadedSection()
    {
        // Both counts must match, because the groups can arrive before their scenarios and a check
        // on the group count alone would return a half-filled section.
        var section = new ActionsSectionViewModel(Service);
        var expected = Host.Groups.Groups.Sum(g => g.Actions.Count);
        await TestWait.Until(() => section.Groups.Count == Host.Groups.Groups.Count
                                   && section.Groups.Sum(g => g.PlayerTasks.Count) == expected);
        return section;
    }

    /// <summary>
    /// Names in the order the view model lists them, which is the order the other asserts compare
    /// against.
    /// </summary>
    private static string[] Names(GroupViewModel group) => group.PlayerTasks.Select(t => t.Name).ToArray();

    [AvaloniaFact]
    public async Task Groups_show_the_stand_ins_groups_scenarios_and_active_scenario()
    {
        var section = await LoadedSection();

        Assert.Equal(["Facade", "Roof", "Garden"], section.Groups.Select(g => g.Name));
        // Order is 1-based and follows the listed order of the groups.
        Assert.Equal([1, 2, 3], section.Groups.Select(g => g.Order));
        var facade = section.Groups[0];
        Assert.Equal(["Rainbow", "Chase", "Strobe"], Names(facade));
        Assert.Equal("Rainbow", facade.ActiveAction?.Name);
        Assert.True(facade.PlayerTasks[0].IsFirst);
        Assert.True(facade.PlayerTasks[2].IsLast);
        // Only the first scenario of Facade is looped and the last one is not, so both values of
        // IsLooped are covered.
        Assert.True(facade.PlayerTasks[0].IsLooped);
        Assert.False(facade.PlayerTasks[2].IsLooped);
        // Garden has no scenario playing, so it has no active scenario.
        Assert.Null(section.Groups[2].ActiveAction);
        Assert.IsType<ActionsContextMenu>(section.ContextMenu);
    }

    [AvaloniaFact]
    public async Task A_group_level_change_round_trips()
    {
        var section = await LoadedSection();
        var roof = section.Groups[1];

        roof.Level = 35;

        await TestWait.Until(() => Host.Groups.Groups[1].Level == 35);
        // The short pause lets any late update from the controller arrive, so a value that springs
        // back to the old level would fail the next assert.
        await Task.Delay(200);
        Assert.Equal(35, roof.Level);
    }

    [AvaloniaFact]
    public async Task A_rename_round_trips_and_a_cancelled_one_restores_the_name()
    {
        var section = await LoadedSection();
        var garden = section.Groups[2];

        garden.IsEditing = true;
        garden.Name = "Backyard";
        await garden.RenameCommand.Execute();
        await TestWait.Until(() => Host.Groups.Groups[2].Name == "Backyard");
        Assert.False(garden.IsEditing);
        Assert.Equal("Backyard", garden.Name);

        garden.IsEditing = true;
        garden.Name = "Typo";
        await garden.CancelRenameCommand.Execute();
        // Runs the queued UI work so the restored name is set before it is read.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("Backyard", garden.Name);
        Assert.False(garden.IsEditing);
    }

    [AvaloniaFact]
    public async Task A_name_being_edited_is_kept_when_the_group_changes_on_the_controller()
    {
        var section = await LoadedSection();
        var roof = section.Groups[1];

        roof.IsEditing = true;
        roof.Name = "Attic";
        // A change to group 2 (Roof) from the controller must update its level but leave the name
        // being edited alone.
        await Service.UpdateGroupLevel(2, 10);
        await TestWait.Until(() => roof.Level == 10);

        Assert.Equal("Attic", roof.Name);
    }

    [AvaloniaFact]
    public async Task Add_group_and_remove_it_again()
    {
        var section = await LoadedSection();

        await ((ActionsContextMenu)section.ContextMenu).AddNewGroupCommand.Execute();
        await TestWait.Until(() => section.Groups.Count == 4);
        var added = section.Groups[3];
        // A new group takes the next id and order after the existing three, and its default name
        // carries the same number.
        Assert.Equal(4, added.Id);
        Assert.Equal("Group 4", added.Name);
        Assert.Equal(4, added.Order);
        // A new group has no scenarios, so it can be removed.
        Assert.True(await added.CanClear.FirstAsync());

        await added.ClearCommand.Execute();
        await TestWait.Until(() => section.Groups.Count == 3);
        Assert.DoesNotContain(Host.Groups.Groups, g => g.Id == 4);
    }

    [AvaloniaFact]
    public async Task Only_an_empty_group_can_be_removed()
    {
        var section = await LoadedSection();

        // Facade still holds scenarios, so removing it is refused.
        Assert.False(await section.Groups[0].CanClear.FirstAsync());
    }

    [AvaloniaFact]
    public async Task A_scenario_level_change_round_trips()
    {
        var section = await LoadedSection();
        // PlayerTasks is indexed by position from 0, while the host's Actions is keyed by Idx, so
        // Chase is PlayerTasks[1] here but Actions[2] below.
        var chase = section.Groups[0].PlayerTasks[1];

        chase.Level = 40;

        await TestWait.Until(() => Host.Groups.Groups[0].Actions[2].Level == 40);
        await chase.SetHundredCommand.Execute();
        await TestWait.Until(() => Host.Groups.Groups[0].Actions[2].Level == 100 && chase.Level == 100);
    }

    [AvaloniaFact]
    public async Task Move_down_and_to_the_end_reorder_the_group()
    {
        var section = await LoadedSection();
        var facade = section.Groups[0];

        await facade.MoveDownCommand.Execute(facade.PlayerTasks[0]);
        await TestWait.Until(() => Names(facade).SequenceEqual(["Chase", "Rainbow", "Strobe"]));
        Assert.Equal(["Chase", "Rainbow", "Strobe"], Host.Groups.Groups[0].Actions.Values.Select(a => a.Name));
        // The active scenario follows Rainbow to its new place, not the first position.
        Assert.Equal("Rainbow", facade.ActiveAction?.Name);

        await facade.MoveToEndCommand.Execute(facade.PlayerTasks[0]);
        await TestWait.Until(() => Names(facade).SequenceEqual(["Rainbow", "Strobe", "Chase"]));
        Assert.True(facade.PlayerTasks[0].IsFirst);
        Assert.True(facade.PlayerTasks[2].IsLast);
        Assert.False(facade.PlayerTasks[0].IsLast);
    }

    [AvaloniaFact]
    public async Task A_scenario_that_is_off_moves_to_another_group()
    {
        var section = await LoadedSection();
        var facade = section.Groups[0];
        var roof = section.Groups[1];

        // Chase is not playing, so it may move; it is appended after Roof's own two scenarios.
        await facade.PlayerTasks[1].MoveToGroupCommand.Execute(roof);

        await TestWait.Until(() => Names(facade).SequenceEqual(["Rainbow", "Strobe"])
                                   && Names(roof).SequenceEqual(["Slow fade", "Sparkle", "Chase"]));
        Assert.Equal(["Slow fade", "Sparkle", "Chase"], Host.Groups.Groups[1].Actions.Values.Select(a => a.Name));
        // The moved scenario now reports the id of its new group.
        Assert.Equal(2, roof.PlayerTasks[2].GroupId);
    }

    [AvaloniaFact]
    public void The_move_menu_offers_only_other_groups()
    {
        // Two bare groups and a task in group 1 are enough; the converter takes the group and the
        // task, in that order.
        var group = new GroupViewModel(new() { Id = 1 }, 1);
        var other = new GroupViewModel(new() { Id = 2 }, 2);
        var task = new PlayerTaskViewModel(new() { GroupId = 1, Idx = 1 }, Service);
        var converter = MoveToGroupEnabledConverter.EnableMoveToGroup;

        // The task's own group is disabled in the menu, and any other group is enabled.
        Assert.Equal(false, converter.Convert([group, task], typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture));
        Assert.Equal(true, converter.Convert([other, task], typeof(bool), null, System.Globalization.CultureInfo.InvariantCulture));
    }

    [AvaloniaFact]
    public async Task All_off_sets_every_scenario_to_0()
    {
        var section = await LoadedSection();

        await ((ActionsContextMenu)section.ContextMenu).OffAllScenariosCommand.Execute();

        await TestWait.Until(() => section.Groups.SelectMany(g => g.PlayerTasks).All(t => t.Level == 0));
        Assert.All(Host.Groups.Groups.SelectMany(g => g.Actions.Values), a => Assert.Equal(0, a.Level));
        // With every level at 0, no group keeps an active scenario.
        Assert.All(section.Groups, g => Assert.Null(g.ActiveAction));
    }

    [AvaloniaFact]
    public async Task All_groups_level_sets_every_group()
    {
        var section = await LoadedSection();

        // The level is passed as text, the way a menu item supplies it.
        await ((ActionsContextMenu)section.ContextMenu).SetAllGroupLevelCommand.Execute("0");

        await TestWait.Until(() => section.Groups.All(g => g.Level == 0));
        Assert.All(Host.Groups.Groups, g => Assert.Equal(0, g.Level));
    }

    [AvaloniaFact]
    public async Task The_section_view_loads_with_groups_and_scenarios()
    {
        var section = await LoadedSection();
        var window = Show(section, 1200, 800);

        var view = window.GetVisualDescendants().OfType<ActionSectionView>().Single();
        Assert.Equal(3, view.GetVisualDescendants().OfType<Expander>().Count());
        // One card per scenario: Facade 3, Roof 2 and Garden 3 make 8.
        Assert.Equal(8, view.GetVisualDescendants().OfType<PlayerTaskView>().Count());
        var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("Facade", texts);
        Assert.Contains("Sparkle", texts);
        Assert.Contains("#2", texts);
        window.Close();
    }

    /// <summary>
    /// A plain fact, since only the service is used and no UI thread is needed.
    /// </summary>
    [Fact]
    public async Task After_the_service_restarts_scenario_changes_reach_it_again()
    {
        // Waits for the full scenario list first, so the restart begins from a loaded state.
        await TestWait.Until(() => Service.GroupsV2.Sum(g => g.Actions.Count) == Host.Groups.ScenarioCount);
        await Service.Stop();
        await Service.Start("hall");
        // After Start the list must be loaded again before a change can be sent.
        await TestWait.Until(() => Service.GroupsV2.Sum(g => g.Actions.Count) == Host.Groups.ScenarioCount);

        // Actions is keyed by Idx, so [2] is Chase.
        var chase = Service.GroupsV2.Single(g => g.Name == "Facade").Actions[2];
        await Service.Update(new DmxPlayerTaskDto { GroupId = chase.GroupId, Idx = chase.Idx, Level = 40 });

        await TestWait.Until(() => Service.GroupsV2.Single(g => g.Name == "Facade").Actions[2].Level == 40);
    }
}
