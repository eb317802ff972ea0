/*
 * Checks HistoryManagerViewModel, built over the session's Service, against the entries in
 * Host.History. LoadedSection waits until the section holds as many entries as Host, then pauses
 * and drains the UI thread so late updates settle. New entries are caused through Service commands
 * or added straight on Host. The tests check that new entries arrive on top, are marked recent,
 * are flagged as warning or error, and are counted in the badge only while the section is closed.
 * One test renders HistoryManagerView, and the last checks ZipHelper's round trip.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlXController;
using Talneto.ControlX.UIClient.Service.Utils;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views;

namespace ControlX.Tests;

/// <summary>The History section against the stand-in: its entries, new ones marked and counted, warnings flagged.</summary>
public class HistoryTests : StandInSession
{
    /// <summary>A section that has taken in the stand-in's history (and its retained last entry).</summary>
    private async Task<HistoryManagerViewModel> LoadedSection()
    {
        var section = new HistoryManagerViewModel(Service);
        // Read before the wait, as the count the section must reach.
        var count = Host.History.Messages.Count;
        await TestWait.Until(() => section.HistoryMessages.Count == count);
        // A fixed 200 ms pause plus RunJobs lets a later delivery, such as the retained last
        // entry, be applied on the UI thread before the list is checked.
        await Task.Delay(200);
        Dispatcher.UIThread.RunJobs();
        return section;
    }

    [AvaloniaFact]
    public async Task History_lists_the_stand_ins_entries_newest_first_none_marked()
    {
        var section = await LoadedSection();

        // Host keeps its entries oldest first, so its reversed list is the expected order.
        var expected = Host.History.Messages.Reverse().Select(m => m.Message).ToList();
        Assert.Equal(expected, section.HistoryMessages.Select(m => m.Message));
        // Nothing loaded at the start counts as recent, so the badge stays at 0.
        Assert.DoesNotContain(section.HistoryMessages, m => m.IsRecent);
        Assert.Equal(0, section.NotifyCount);
        Assert.Equal("History", section.Header);
    }

    [AvaloniaFact]
    public async Task A_command_to_the_controller_adds_a_recent_entry_on_top()
    {
        var section = await LoadedSection();

        await Service.SetSchedulerState(true);
        await TestWait.Until(() => section.HistoryMessages.Any(m => m.Message == "Scheduler switched on"));
        await Task.Delay(200);
        Dispatcher.UIThread.RunJobs();

        var top = section.HistoryMessages[0];
        Assert.Equal("Scheduler switched on", top.Message);
        Assert.Equal("Scheduler", top.Source);
        Assert.True(top.IsRecent);
        // Only the new entry is recent; the loaded ones are not.
        Assert.Single(section.HistoryMessages, m => m.IsRecent);
        // The counts match, so the new entry was not added twice.
        Assert.Equal(Host.History.Messages.Count, section.HistoryMessages.Count);
    }

    [AvaloniaFact]
    public async Task Warning_and_error_entries_are_flagged()
    {
        var section = await LoadedSection();

        // Deleting an unknown device id leads to a warning entry, while the error entry is added
        // directly on Host.
        await Service.DeleteDevice(999);
        await Host.History.AddAsync(HistoryLog.Error, "Art-Net", "Node 2 lost");
        await TestWait.Until(() => section.HistoryMessages.Count(m => m.IsRecent) == 2);

        var warning = section.HistoryMessages.Single(m => m.Message == "Device \"999\" not found");
        Assert.True(warning.IsWarning);
        Assert.False(warning.IsError);
        var error = section.HistoryMessages.Single(m => m.Message == "Node 2 lost");
        Assert.True(error.IsError);
        Assert.False(error.IsWarning);
        // Info entries carry neither flag.
        Assert.DoesNotContain(section.HistoryMessages, m => m.Type == HistoryLog.Info && (m.IsWarning || m.IsError));
    }

    [AvaloniaFact]
    public async Task Badge_counts_new_entries_while_closed_and_clears_on_open()
    {
        var section = await LoadedSection();

        await Service.SetSchedulerState(true);
        await Service.SetServiceName("Stage");
        // Two commands while the section is closed bring the badge to 2.
        await TestWait.Until(() => section.NotifyCount == 2);

        section.Open();
        Assert.Equal(0, section.NotifyCount);
        await Service.SetSchedulerState(false);
        await TestWait.Until(() => section.HistoryMessages[0].Message == "Scheduler switched off");
        // Entries that arrive while the section is open do not raise the badge.
        Assert.Equal(0, section.NotifyCount);

        section.Close();
        await Service.SetSchedulerState(true);
        // After Close, counting starts again from 0.
        await TestWait.Until(() => section.NotifyCount == 1);
    }

    [AvaloniaFact]
    public async Task View_shows_the_rows_colours_warnings_and_starts_a_visible_new_entry()
    {
        var section = await LoadedSection();
        var window = Show(new HistoryManagerView { DataContext = section }, 1000, 600);

        await Service.DeleteDevice(999);
        await TestWait.Until(() => section.HistoryMessages.Any(m => m.IsRecent));
        Dispatcher.UIThread.RunJobs();

        var view = (HistoryManagerView)window.Content!;
        var texts = view.GetVisualDescendants().OfType<TextBlock>().ToList();
        Assert.Contains(texts, t => t.Text == Host.History.Messages[0].Message);
        var warningText = texts.Single(t => t.Text == "Device \"999\" not found");
        var brush = Assert.IsAssignableFrom<ISolidColorBrush>(warningText.Foreground);
        // Either colour is accepted for the warning text.
        Assert.Contains(brush.Color, new[] { Colors.DarkGoldenrod, Colors.Yellow });
        // The new entry gets the "new" style class and is marked as started.
        Assert.Contains("new", warningText.Classes);
        Assert.True(section.HistoryMessages[0].IsStarted);
        window.Close();
    }

    [Fact]
    public void Zip_writes_a_whole_gzip_stream_that_Unzip_reads_back()
    {
        var zipped = ZipHelper.Zip("Scenario started");

        // A whole gzip stream ends with the length of its input.
        Assert.Equal(16, BitConverter.ToInt32(zipped, zipped.Length - 4));
        Assert.Equal("Scenario started", ZipHelper.Unzip(zipped));
    }
}
