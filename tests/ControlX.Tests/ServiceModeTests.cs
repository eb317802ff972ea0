/*
 * Tests the service-mode section's tasks against the in-process controller. Each test opens the
 * section with one task chosen, changes that task's settings or runs its commands, and then checks
 * the frames the controller echoes back through ServiceDataReceived. InitializeAsync attaches the
 * echo queue before the tests run and waits until the service knows all four universes. Echo polls
 * that queue for the newest frame that matches a predicate. Tests clear the queue before a step
 * whose effect must come from a later frame, and every test that opens a section deactivates it at
 * the end.
 */
using System.Collections.Concurrent;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Sections;
using Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

namespace ControlX.Tests;

/// <summary>The service-mode tasks drive the stand-in's output; its echo comes back into the tasks.</summary>
public class ServiceModeTests : StandInSession
{
    /// <summary>Every frame the stand-in echoed, in order.</summary>
    private readonly ConcurrentQueue<byte[]> _echoes = new();

    public override async ValueTask InitializeAsync()
    {
        // The base setup runs first, because it creates Service, and the handler below needs
        // Service to attach to.
        await base.InitializeAsync();
        // The queue is concurrent, so the event can add frames while a test enumerates or clears
        // it.
        Service.ServiceDataReceived += (_, data) => _echoes.Enqueue(data);
        // The tests index TargetUniverses and count four universe check boxes, so setup waits
        // until every universe has arrived.
        await TestWait.Until(() => Service.Universes.Count == 4);
    }

    /// <summary>The open section with the given task shown.</summary>
    private ServiceModeSectionViewModel OpenSection<TTask>() where TTask : ServiceTaskViewModel
    {
        var section = new ServiceModeSectionViewModel(Service);
        // OfType also yields subclasses of TTask, so the exact-type filter picks the task class
        // itself; First throws if no such task exists.
        section.CurrentTask = section.Tasks.OfType<TTask>().First(task => task.GetType() == typeof(TTask));
        section.Open();
        return section;
    }

    /// <summary>
    /// Returns the newest echo that matches, polling with TestWait.Until's default 5 s limit. The
    /// assignment inside the condition keeps the frame from the poll that succeeded, and a timeout
    /// throws TimeoutException.
    /// </summary>
    private async Task<byte[]> Echo(Func<byte[], bool> match)
    {
        byte[]? found = null;
        await TestWait.Until(() => (found = _echoes.LastOrDefault(match)) != null);
        // Until only returns after the condition held, so found is set here.
        return found!;
    }

    /// <summary>
    /// Takes the first count * 3 channels, the channels of count RGB lamps; for example, count 4
    /// gives channels 0-11.
    /// </summary>
    private static byte[] Lamps(byte[] frame, int count) => frame.Take(count * 3).ToArray();

    [AvaloniaFact]
    public async Task Overflow_sends_a_gradient_over_four_rgb_lamps_and_moves_it_one_lamp_per_tick()
    {
        var section = OpenSection<OverflowTask>();
        var overflow = (OverflowTask)section.CurrentTask;
        // The defaults are an RGB footprint over 12 channels, which is 12 / 3 = 4 lamps.
        Assert.Equal("rgb", overflow.Footprint);
        Assert.Equal(12, overflow.RangeLenght);

        // The gradient is echoed before the task is started, so the first frame with channel 0 lit
        // already carries it.
        var gradient = Lamps(await Echo(frame => frame[0] != 0), 4);
        Assert.Equal(4, overflow.LampCount);
        // Blue-red-lime-blue sampled at the four lamp centres (1/8, 3/8, 5/8, 7/8).
        int[] expected = [128, 0, 128, 191, 64, 0, 64, 191, 0, 0, 128, 128];
        // Each channel may differ from its expected value by up to 4 in either direction.
        for (var i = 0; i < expected.Length; i++)
            Assert.InRange(gradient[i], expected[i] - 4, expected[i] + 4);

        // Clearing makes the shifted patterns below match only frames sent after start.
        _echoes.Clear();
        overflow.Speed = 100;
        await overflow.StartCommand.Execute();
        // The first tick puts the last lamp first; the next one shifts by another lamp.
        byte[] oneLamp = [.. gradient[9..], .. gradient[..9]];
        // A rotation by six channels, or two lamps, gives C D A B.
        byte[] twoLamps = [.. gradient[6..], .. gradient[..6]];
        await Echo(frame => Lamps(frame, 4).SequenceEqual(oneLamp));
        await Echo(frame => Lamps(frame, 4).SequenceEqual(twoLamps));
        Assert.True(overflow.IsRunning);
        await overflow.StopCommand.Execute();
        Assert.False(overflow.IsRunning);
        // The output window ends with the lamps.
        Assert.All(_echoes.Last().Skip(12), value => Assert.Equal(0, value));
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task Overflow_keeps_running_while_its_footprint_and_range_change_and_a_single_lamp_is_dark()
    {
        var section = OpenSection<OverflowTask>();
        var overflow = (OverflowTask)section.CurrentTask;
        // With three channels per lamp, 512 channels give 512 / 3 = 170 lamps, with 2 channels
        // left over.
        overflow.RangeLenght = 512;
        await TestWait.Until(() => overflow.LampCount == 170);
        overflow.Speed = 20;
        await overflow.StartCommand.Execute();

        // Ticks and echoes go on while the ticked channel waits for the throttled recalculation.
        overflow.FootprintItems.Single(item => item.Key == 'w').IsChecked = true;
        // Checking 'w' makes the footprint four channels wide, so 512 / 4 = 128 lamps.
        await TestWait.Until(() => overflow.LampCount == 128);
        _echoes.Clear();
        // A lit channel among the first 12 of a frame sent after the clear shows the ticks went on
        // after the recalculation.
        await Echo(frame => frame.Take(12).Any(value => value != 0));

        // Too short a range for two lamps: no gradient, nothing lit.
        overflow.RangeLenght = 7;
        // 7 / 4 leaves room for one lamp only.
        await TestWait.Until(() => overflow.LampCount == 1);
        _echoes.Clear();
        // Waiting for five new echoes makes sure the last one was sent after the range change.
        await TestWait.Until(() => _echoes.Count >= 5);
        Assert.All(_echoes.Last(), value => Assert.Equal(0, value));
        Assert.True(overflow.IsRunning);
        await overflow.StopCommand.Execute();
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task Running_fire_lights_one_channel_at_brightness_and_steps_through_the_range()
    {
        var section = OpenSection<RunningFireSettingsViewModel>();
        var fire = (RunningFireSettingsViewModel)section.CurrentTask;
        // RangeStart counts from 1 while frames index from 0, so start 10 with length 5 covers
        // indices 9-13.
        fire.RangeStart = 10;
        fire.RangeLenght = 5;
        fire.Brightness = 200;

        // Before any step, only the first channel of the range is lit, at the set brightness.
        var frame = await Echo(f => f[9] == 200);
        Assert.Equal(1, frame.Count(value => value != 0));

        await fire.StepForwardCommand.Execute();
        // One step forward moves the lit channel from index 9 to index 10 and keeps it the only
        // lit channel.
        await Echo(f => f[10] == 200 && f.Count(value => value != 0) == 1);

        fire.Speed = 40;
        await fire.StartCommand.Execute();
        // Index 13 is the last channel of the range.
        await Echo(f => f[13] == 200);
        // After the last channel of the range it starts again at the first.
        _echoes.Clear();
        // The queue was cleared, so this match has to come from a frame after the wrap back to
        // index 9.
        await Echo(f => f[9] == 200 && f.Count(value => value != 0) == 1);
        await fire.StopCommand.Execute();
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task Running_fire_steps_back_from_the_first_channel_to_the_last_of_the_range()
    {
        var section = OpenSection<RunningFireSettingsViewModel>();
        var fire = (RunningFireSettingsViewModel)section.CurrentTask;
        fire.RangeStart = 3;
        fire.RangeLenght = 4;

        // Start 3 with length 4 covers indices 2-5, so a step back from the first channel lands on
        // index 5.
        await fire.StepBackwardCommand.Execute();
        var frame = await Echo(f => f[5] == 255);
        // No brightness was set here, and the lit channel reads 255.
        Assert.Equal(1, frame.Count(value => value != 0));
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task By_address_sets_the_chosen_address_on_and_off_and_the_echo_fills_its_buffer()
    {
        var section = OpenSection<ByAddressTask>();
        var task = (ByAddressTask)section.CurrentTask;
        // The second target universe turns out to be universe 2 in the output's universe list
        // below.
        section.TargetUniverses[1].IsSelected = true;
        task.Buffer[99].IsSelected = true;
        task.Brightness = 77;

        await task.ToggleOnCommand.Execute();
        await TestWait.Until(() => task.Buffer[99].Value == 77);
        // The controller's received output holds the brightness at address index 99.
        Assert.Equal(77, Host.ServiceMode.Output!.Data![99]);
        Assert.Equal([(ushort)2], Host.ServiceMode.Output.UniversesList);
        // Only the selected cell is non-zero.
        Assert.Equal(1, task.Buffer.Count(cell => cell.Value != 0));

        await task.ToggleOffCommand.Execute();
        await TestWait.Until(() => task.Buffer[99].Value == 0);
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task List_selection_toggles_every_selected_address_and_clears_the_selection()
    {
        var section = OpenSection<ListSelectionSettingsViewModel>();
        var task = (ListSelectionSettingsViewModel)section.CurrentTask;
        task.Buffer[4].IsSelected = true;
        task.Buffer[6].IsSelected = true;
        task.Brightness = 50;

        // Both selected addresses are switched on at the set brightness; the echo must show
        // exactly those two channels lit.
        await task.ToggleCommand.Execute(true);
        await Echo(f => f[4] == 50 && f[6] == 50 && f.Count(value => value != 0) == 2);

        await task.ClearSelectionCommand.Execute();
        Assert.DoesNotContain(task.Buffer, cell => cell.IsSelected);
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task By_channel_writes_the_profile_values_into_every_whole_lamp_of_the_range()
    {
        var section = OpenSection<ByChannelTask>();
        var task = (ByChannelTask)section.CurrentTask;
        task.Current = task.Items.Single(profile => profile.Name == "RGBW");
        // The RGBW profile uses four channels per lamp, so 10 channels hold 10 / 4 = 2 lamps with
        // 2 left over.
        task.RangeLenght = 10;
        task.Color = Avalonia.Media.Colors.Red;
        // Channel 3 of the profile is the fourth value of each lamp, written after Red's 255, 0,
        // 0.
        task.Channels[3].Value = 9;

        // Two RGBW lamps fit in ten channels; the two channels left over stay dark.
        await Echo(f => f.Take(12).SequenceEqual(new byte[] { 255, 0, 0, 9, 255, 0, 0, 9, 0, 0, 0, 0 }));
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task A_closed_section_sends_nothing()
    {
        var section = OpenSection<ByAddressTask>();
        var task = (ByAddressTask)section.CurrentTask;
        // The section is closed before anything is toggled, so the toggle below happens with the
        // section closed.
        section.Close();

        task.Buffer[0].IsSelected = true;
        await task.ToggleOnCommand.Execute();
        // The test checks that nothing arrives, which cannot be polled for, so it waits a fixed
        // 500 ms instead.
        await Task.Delay(500);
        Assert.DoesNotContain(_echoes, frame => frame[0] != 0);
        section.Deactivate();
    }

    [AvaloniaFact]
    public async Task Section_view_loads_the_controls_of_the_chosen_task()
    {
        var section = OpenSection<OverflowTask>();
        var window = Show(new ServiceModeSectionView { DataContext = section }, 1200, 800);

        Assert.Single(window.GetVisualDescendants().OfType<OverflowSettingsControl>());
        var data = window.GetVisualDescendants().OfType<OverflowDataControl>().Single();
        Assert.True(data.DataControlLoaded);
        // The check boxes whose content is a ushort are the universe choices, one for each of the
        // four universes.
        Assert.Equal(4, window.GetVisualDescendants().OfType<CheckBox>().Count(box => box.Content is ushort));

        section.CurrentTask = section.Tasks.OfType<ByAddressTask>().First();
        // Running the dispatcher's jobs lets the view swap in the new task's controls before the
        // asserts.
        Dispatcher.UIThread.RunJobs();
        Assert.Single(window.GetVisualDescendants().OfType<ByAddressSettingsControl>());
        // The by-address buffer shows one list item for each of the 512 addresses.
        Assert.Equal(512, window.GetVisualDescendants().OfType<ListBoxItem>().Count());
        window.Close();
        section.Deactivate();
    }

    [AvaloniaFact]
    public void Range_fields_keep_start_and_length_inside_the_frame()
    {
        var section = OpenSection<OverflowTask>();
        var overflow = (OverflowTask)section.CurrentTask;
        var window = Show(new ServiceModeSectionView { DataContext = section }, 1200, 800);
        // Field 0 is the range start and field 1 is the range length, as the asserts that follow
        // show.
        var fields = window.GetVisualDescendants().OfType<RangeControl>().Single().GetVisualDescendants().OfType<NumericUpDown>().ToArray();

        // The Up key stops at each field's maximum, which follows the other field.
        void PressUp(NumericUpDown field, int times)
        {
            // Focusing the inner text box sends the arrow-key presses to this field.
            field.FindDescendantOfType<TextBox>()!.Focus();
            for (var i = 0; i < times; i++)
                window.KeyPressQwerty(PhysicalKey.ArrowUp, RawInputModifiers.None);
        }
        fields[1].Value = 8;
        fields[0].Value = 500;
        // With length 8, the start can rise only to 505, because 505 + 8 - 1 = 512 is the last
        // channel.
        PressUp(fields[0], 10);
        Assert.Equal(505, overflow.RangeStart);
        // The range already ends at channel 512, so the length stays at 8.
        PressUp(fields[1], 4);
        Assert.Equal(8, overflow.RangeLenght);
        window.Close();
        section.Deactivate();
    }

    [Fact]
    public async Task Stopping_the_service_unsubscribes_its_service_mode_data()
    {
        var unsubscribed = new ConcurrentQueue<string>();
        // Records each topic filter that a client unsubscribes from on the controller's broker.
        Host.Broker.Server.ClientUnsubscribedTopicAsync += e =>
        {
            unsubscribed.Enqueue(e.TopicFilter);
            return Task.CompletedTask;
        };

        await Service.Stop();

        // Waits until the service's data topic filter has been unsubscribed.
        await TestWait.Until(() => unsubscribed.Contains("talneto/cx/hall/ccx/service/data"));
    }
}
