/*
 * Exercises the scheduler section's view models against the host's three seeded jobs: creating,
 * editing, validating, reordering, copying, cloning, deleting and test-running jobs, plus the
 * section's view. Each test opens a fresh section and waits until both the job list and the sorted
 * collection hold the three jobs, since they fill asynchronously from the service. Changes made
 * through the section are checked twice: on the job cards the section shows, and on the host's
 * scheduler store via StandInJob. Editing works on an editor object held by the section, which is
 * cleared on save or cancel.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;
using Talneto.ControlX.UIClient.Views;

namespace ControlX.Tests;

/// <summary>The scheduler section's jobs against the stand-in: edit, save, reorder, copy, delete, test.</summary>
public class SchedulerTests : StandInSession
{
    private async Task<SchedulerSectionViewModel> OpenSection()
    {
        var section = new SchedulerSectionViewModel(Service, new SnackbarService());
        // Jobs and JobsSorted fill separately, so the wait covers both before a test starts.
        await TestWait.Until(() => section.Jobs.Count == 3 && section.JobsCollection.JobsSorted.Count == 3);
        return section;
    }

    private static SchedulerJobViewModel Job(SchedulerSectionViewModel section, string name) =>
        (SchedulerJobViewModel)section.Jobs.Single(job => job.Name == name);

    /// <summary>
    /// Reads the job as the host stores it, to check what was actually saved.
    /// </summary>
    private SchedulerJobDto StandInJob(string name) => (SchedulerJobDto)Host.Scheduler.Jobs.Single(job => job.Name == name);

    [AvaloniaFact]
    public async Task New_job_with_days_and_an_on_time_is_saved_from_the_editor()
    {
        var section = await OpenSection();

        await section.CreateNewJobCommand.Execute();
        var editor = Assert.IsType<SchedulerJobViewModel>(section.Editor);
        editor.Name = "Stage wash";
        editor.Days.Single(day => day.Day == DayOfWeek.Monday).IsSelected = true;
        editor.OnTimes.TimeText = "18:30";
        // Adds an action to the on-time list; the lines after it fill in the first entry's topic
        // and payload.
        await editor.OnTimes.Actions.AddActionCommand.Execute();
        editor.OnTimes.Actions.Actions[0].Topic = "v1/groups/1/2/level";
        editor.OnTimes.Actions.Actions[0].Payload = "80";
        Assert.True(await editor.IsValid.FirstAsync());
        await editor.SaveCommand.Execute();

        // Saving closes the editor.
        Assert.Null(section.Editor);
        await TestWait.Until(() => section.Jobs.Any(job => job.Name == "Stage wash"));
        var saved = StandInJob("Stage wash");
        Assert.Equal([DayOfWeek.Monday], saved.Days);
        Assert.Equal(new TimeSpan(18, 30, 0), saved.OnTime.Time);
        Assert.Equal("80", saved.OnTime.Actions.Single().Payload);
        var card = Job(section, "Stage wash");
        // With the three seeded jobs at orders 1 to 3, the new job is appended as order 4.
        Assert.Equal(4, card.Order);
        Assert.Equal("v1/groups/1/2/level", card.Topic);
    }

    [AvaloniaFact]
    public async Task Edited_job_changes_its_card_only_when_saved()
    {
        var section = await OpenSection();
        var card = Job(section, "Night lights");

        await section.OpenJobCommand.Execute(card);
        var editor = section.Editor!;
        editor.Name = "Night lights late";
        editor.Days.Single(day => day.Day == DayOfWeek.Sunday).IsSelected = false;
        editor.ExcludeDates = "2025-12-24, 2025-12-31";
        // Until the job is saved, edits stay in the editor, and the card keeps its old name and
        // days.
        Assert.Equal("Night lights", card.Name);
        Assert.True(card.Days.Single(day => day.Day == DayOfWeek.Sunday).IsSelected);
        await editor.SaveCommand.Execute();

        await TestWait.Until(() => card.Name == "Night lights late");
        Assert.False(card.Days.Single(day => day.Day == DayOfWeek.Sunday).IsSelected);
        // The card keeps the excluded dates as text, while the host stores them parsed into dates.
        Assert.Equal("2025-12-24, 2025-12-31", card.ExcludeDates);
        // Editing keeps the job in its place at order 2.
        Assert.Equal(2, card.Order);
        Assert.Equal([new DateOnly(2025, 12, 24), new DateOnly(2025, 12, 31)], StandInJob("Night lights late").ExcludeDates);
    }

    [AvaloniaFact]
    public async Task Editor_refuses_a_job_without_days_a_wrong_date_or_a_wrong_time_and_cancel_keeps_the_card()
    {
        var section = await OpenSection();
        var card = Job(section, "Evening show");
        await section.OpenJobCommand.Execute(card);
        var editor = section.Editor!;
        Assert.True(await editor.IsValid.FirstAsync());

        await editor.ClearDaysCommand.Execute();
        // With no day selected, the days check fails and Save is disabled.
        Assert.False(await editor.IsDaysValid.FirstAsync());
        Assert.False(await editor.SaveCommand.CanExecute.FirstAsync());
        editor.Days[0].IsSelected = true;
        Assert.True(await editor.IsValid.FirstAsync());

        // A month of 13 makes the include dates invalid.
        editor.IncludeDates = "2025-13-01";
        Assert.False(await editor.IsValid.FirstAsync());
        editor.IncludeDates = "2025-12-01";
        // An hour of 25 is out of range and yields exactly one off-time error.
        editor.OffTimes.TimeText = "25:00";
        Assert.False(await editor.IsValid.FirstAsync());
        Assert.Single(editor.OffErrors);
        editor.OffTimes.TimeText = "23:00";
        // A negative time is refused as well, with one on-time error.
        editor.OnTimes.TimeText = "-13:00";
        Assert.Single(editor.OnErrors);

        // Cancel discards every change, so the card still has Friday and Saturday selected and no
        // include dates.
        await editor.CancelCommand.Execute();
        Assert.Null(section.Editor);
        Assert.Equal([DayOfWeek.Friday, DayOfWeek.Saturday], card.Days.Where(day => day.IsSelected).Select(day => day.Day).Order());
        Assert.Equal("", card.IncludeDates);
    }

    [AvaloniaFact]
    public async Task Job_moves_down_and_to_the_start()
    {
        var section = await OpenSection();
        var jobs = section.JobsCollection;
        string[] Names() => jobs.JobsSorted.Select(job => job.Name).ToArray();

        await jobs.JobDownCommand.Execute(Job(section, "Evening show"));
        // Moving the first job down swaps it with the second. The new order comes back from the
        // host, so the test waits for it.
        await TestWait.Until(() => Names().SequenceEqual(["Night lights", "Evening show", "Morning off"]));

        await jobs.JobToStartCommand.Execute(Job(section, "Morning off"));
        await TestWait.Until(() => Names().SequenceEqual(["Morning off", "Night lights", "Evening show"]));
        // After the moves, the orders are renumbered 1, 2, 3 in list order.
        Assert.Equal([1, 2, 3], jobs.JobsSorted.Select(job => job.Order));

        // The last job goes no further down.
        await jobs.JobDownCommand.Execute(Job(section, "Evening show"));
        // Moving the last job down leaves the host's order unchanged.
        Assert.Equal(["Morning off", "Night lights", "Evening show"], Host.Scheduler.Jobs.Select(job => job.Name));
    }

    [AvaloniaFact]
    public async Task Pasted_job_is_a_copy_named_with_the_next_free_copy_number()
    {
        var section = await OpenSection();
        var jobs = section.JobsCollection;
        // Nothing has been copied yet, so paste is disabled.
        Assert.False(await jobs.PasteJobCommand.CanExecute.FirstAsync());

        await jobs.CopyJobCommand.Execute(Job(section, "Evening show"));
        await jobs.PasteJobCommand.Execute();
        await TestWait.Until(() => section.Jobs.Any(job => job.Name == "Evening show - Copy"));
        var copy = StandInJob("Evening show - Copy");
        Assert.Equal([DayOfWeek.Friday, DayOfWeek.Saturday], copy.Days);
        // The copy is stored as a new job, with an id other than 1.
        Assert.NotEqual(1, copy.JobId);

        // With #2 and #5 taken, counting goes on from the highest number.
        await Service.AddOrUpdateJob(new SchedulerJobDto { Name = "Evening show - Copy #2" });
        await Service.AddOrUpdateJob(new SchedulerJobDto { Name = "Evening show - Copy #5" });
        // Three seeded jobs, the first copy and the two added names make six.
        await TestWait.Until(() => section.Jobs.Count == 6);
        await jobs.PasteJobCommand.Execute();
        // Numbering continues from the highest number taken, #5, to #6, rather than filling the
        // gap at #3.
        await TestWait.Until(() => section.Jobs.Any(job => job.Name == "Evening show - Copy #6"));
    }

    [AvaloniaFact]
    public async Task Clone_copies_every_selected_job_and_clears_the_selection()
    {
        var section = await OpenSection();
        Job(section, "Evening show").IsSelected = true;
        Job(section, "Morning off").IsSelected = true;

        await section.JobsCollection.CloneJobsCommand.Execute();

        await TestWait.Until(() => section.Jobs.Count == 5);
        Assert.Contains(section.Jobs, job => job.Name == "Evening show - Copy");
        Assert.Contains(section.Jobs, job => job.Name == "Morning off - Copy");
        // Cloning also clears the selection on every job.
        Assert.DoesNotContain(section.Jobs, job => job.IsSelected);
    }

    [AvaloniaFact]
    public async Task Selected_jobs_are_deleted_only_after_confirmation()
    {
        var section = await OpenSection();
        var jobs = section.JobsCollection;
        var answer = false;
        // The confirmation interaction answers with whatever value answer holds at the moment it
        // is asked.
        jobs.ConfirmRemove.RegisterHandler(context => context.SetOutput(answer));
        Job(section, "Evening show").IsSelected = true;
        Job(section, "Night lights").IsSelected = true;
        Assert.True(await jobs.IsSelected.FirstAsync());

        await jobs.DeleteSelectedCommand.Execute();
        // A refused confirmation deletes nothing on the host.
        Assert.Equal(3, Host.Scheduler.Jobs.Count);

        answer = true;
        await jobs.DeleteSelectedCommand.Execute();
        await TestWait.Until(() => section.Jobs.Count == 1);
        Assert.Equal("Morning off", section.Jobs.Single().Name);
        // The remaining job's order is renumbered to 1, which arrives after the deletion.
        await TestWait.Until(() => section.Jobs.Single().Order == 1);
        Assert.Equal("Morning off", Host.Scheduler.Jobs.Single().Name);
    }

    [AvaloniaFact]
    public async Task Testing_a_job_runs_its_on_time_actions_on_the_stand_in()
    {
        var section = await OpenSection();

        await section.JobsCollection.RunJobCommand.Execute(Job(section, "Evening show"));

        // Test-running a job is checked through the message it leaves in the host's history.
        await TestWait.Until(() => Host.History.Messages.Any(message =>
            message.Message == "Test of 1 job action(s) run: v1/groups/1/1/level = 100"));
    }

    [AvaloniaFact]
    public async Task Section_view_shows_the_cards_in_order_and_the_editor_of_an_opened_job()
    {
        var section = await OpenSection();
        var window = Show(section, 1000, 800);

        var list = window.GetVisualDescendants().OfType<JobsCollectionView>().Single();
        var titles = list.GetVisualDescendants().OfType<TextBlock>().Select(text => text.Text).ToList();
        // Card titles end with a period, and Evening show's card comes before Night lights'.
        Assert.True(titles.IndexOf("Evening show.") < titles.IndexOf("Night lights."));
        Assert.Contains("Sunset +00:15", titles);

        await section.OpenJobCommand.Execute(Job(section, "Evening show"));
        Dispatcher.UIThread.RunJobs();
        var editor = window.GetVisualDescendants().OfType<SchedulerJobView>().Single();
        // Two time tables and two action lists appear, matching the editor's OnTimes and OffTimes.
        Assert.Equal(2, editor.GetVisualDescendants().OfType<TimeTableView>().Count());
        Assert.Equal(2, editor.GetVisualDescendants().OfType<TriggerActionsView>().Count());
        // While the editor is open, the job list is hidden.
        Assert.False(list.IsEffectivelyVisible);
        window.Close();
    }
}
