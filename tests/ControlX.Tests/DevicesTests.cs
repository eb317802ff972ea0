/*
 * Exercises the Devices section through the full main screen view model, opened with
 * LoginFlowTests.NewMain over the session's Client. Results are checked both in the section's
 * DynDevices and in the devices Host stores. OpenDevices waits until the two devices Host starts
 * with are listed. User choices come from handlers the tests register on interactions such as
 * AddDialog and ConfirmRemove, in place of a shown dialog, and validation is read from each view
 * model's ValidationContext. The last test shows the real window and drives the edit dialog
 * through its Save button, closing the window in a finally block.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Entities;
using Talneto.ControlX.UIClient.Views;

namespace ControlX.Tests;

/// <summary>The Devices section through its real view models against the stand-in (devices 192.0.2.11 and .12).</summary>
public class DevicesTests : StandInSession
{
    /// <summary>
    /// This class asks for the Host setup, and the screen itself is opened by OpenDevices.
    /// </summary>
    protected override Setup Prepare => Setup.Host;

    private async Task<(MainServiceViewModel Screen, DevicesSectionViewModel Devices)> OpenDevices()
    {
        var screen = await OpenScreen(LoginFlowTests.NewMain(Client));
        var devices = screen.Sections.OfType<DevicesSectionViewModel>().Single();
        // Both devices load after the screen opens, so tests wait for them before looking one up.
        await TestWait.Until(() => devices.DynDevices.Count == 2);
        return (screen, devices);
    }

    /// <summary>
    /// Single throws when no device, or more than one, has the address, so a lookup also fails on a
    /// duplicate row.
    /// </summary>
    private static DeviceViewModel Device(DevicesSectionViewModel section, string ip) =>
        section.DynDevices.Single(d => d.IpAddress == ip);

    /// <summary>
    /// Returns null when Host holds no device with that address, which is how deletes and address
    /// changes are seen on Host.
    /// </summary>
    private DeviceDto? Stored(string ip) => Host.Devices.Devices.SingleOrDefault(d => d.IPAddress == ip);

    [AvaloniaFact]
    public async Task Add_device_through_the_dialog_lists_it()
    {
        var (_, section) = await OpenDevices();
        // The handler plays the user: it fills in the dialog it is given and returns it as the
        // result, as pressing Save would.
        section.AddDialog.RegisterHandler(context =>
        {
            var dialog = context.Input;
            dialog.Name = "Stage node";
            dialog.IpAddress = "192.0.2.50";
            // Two ports, with a universe typed for the first one only, so the second stays unset.
            dialog.SelectedPortCount = 2;
            dialog.Universes[0].EditUid = "7";
            context.SetOutput(dialog);
        });

        await section.AddDeviceCommand.Execute();

        await TestWait.Until(() => section.DynDevices.Any(d => d.IpAddress == "192.0.2.50"));
        var added = Device(section, "192.0.2.50");
        Assert.Equal("Stage node", added.Name);
        // Universes keep port order, with an untouched port left null, and port indexes count from
        // 1.
        Assert.Equal([7, null], added.Universes.Select(p => p.Uid));
        Assert.Equal([1, 2], added.Universes.Select(p => p.Index));
        // The new device is stored with Id 3, after the two that Host started with, and the status
        // text ends with that id.
        Assert.Equal(3, Stored("192.0.2.50")!.Id);
        Assert.EndsWith(" 3", section.Status);
    }

    [AvaloniaFact]
    public async Task Inline_edit_changes_the_ip_and_then_a_ports_universe()
    {
        var (_, section) = await OpenDevices();
        var device = Device(section, "192.0.2.11");

        device.EditIpAddress = "192.0.2.99";
        await device.AcceptEditCommand.Execute();
        // The same Id 1 now sits under the new address, so the edit updated the device rather than
        // adding one.
        await TestWait.Until(() => Stored("192.0.2.99") is { Id: 1 });

        device.Universes[2].EditUid = "9";
        await device.AcceptEditPortCommand.Execute(device.Universes[2]);
        await TestWait.Until(() => Stored("192.0.2.99")!.Universes[2] == 9);
        // Only the third slot changed; the other universes and the unset fourth port stay as
        // stored.
        Assert.Equal([1, 2, 9, null], Stored("192.0.2.99")!.Universes);
        // The view model's Uid follows once the change comes back from Host.
        await TestWait.Until(() => device.Universes[2].Uid == 9);
        Assert.Equal("192.0.2.99", device.IpAddress);
    }

    [AvaloniaFact]
    public async Task Port_text_that_is_not_a_number_restores_the_universe_and_sends_nothing()
    {
        var (_, section) = await OpenDevices();
        var device = Device(section, "192.0.2.12");
        var port = device.Universes[0];

        port.EditUid = "abc";
        // "abc" is not a number, so accepting it reverts the port instead of sending anything.
        await device.AcceptEditPortCommand.Execute(port);

        // The edit text goes back to the stored 3, and Host's list is unchanged.
        Assert.Equal("3", port.EditUid);
        Assert.Equal(3, port.Uid);
        Assert.Equal([3, 4], Stored("192.0.2.12")!.Universes);
    }

    [AvaloniaFact]
    public async Task Duplicate_or_malformed_ip_is_refused_by_validation()
    {
        var (_, section) = await OpenDevices();
        var device = Device(section, "192.0.2.11");

        // The other device's address counts as a duplicate, so accepting is disabled.
        device.EditIpAddress = "192.0.2.12";
        Assert.False(await device.AcceptEditCommand.CanExecute.FirstAsync());
        Assert.Equal(["The address is already on the list"], device.ValidationContext.Text);
        // With only three octets the address is malformed, so the message switches to the format
        // error.
        device.EditIpAddress = "192.0.2";
        Assert.False(await device.AcceptEditCommand.CanExecute.FirstAsync());
        Assert.Equal(["Incorrect IP address"], device.ValidationContext.Text);
        // The same message is also reported through GetErrors for the EditIpAddress property.
        Assert.Equal(["Incorrect IP address"], device.GetErrors(nameof(DeviceViewModel.EditIpAddress)).Cast<string>());
        // The device's own address is valid again, so it is not counted against itself.
        device.EditIpAddress = "192.0.2.11";
        Assert.True(await device.AcceptEditCommand.CanExecute.FirstAsync());

        // The dialog: a listed or malformed address, or a universe that is not a number, keeps Save disabled.
        var dialog = new AddDeviceDialogViewModel(section.Devices.Select(d => d.IpAddress), null);
        // Built with the listed addresses and no device, as when adding, so .12 is a duplicate.
        dialog.IpAddress = "192.0.2.12";
        Assert.False(await dialog.ValidationContext.Valid.FirstAsync());
        // An octet of 300 exceeds 255, so the address is malformed.
        dialog.IpAddress = "192.0.2.300";
        Assert.Equal(["Incorrect IP address"], dialog.ValidationContext.Text);
        dialog.IpAddress = "192.0.2.60";
        Assert.True(await dialog.ValidationContext.Valid.FirstAsync());
        // Three ports give three universe rows, so index 2 exists.
        dialog.SelectedPortCount = 3;
        dialog.Universes[2].EditUid = "x";
        Assert.Equal(["A universe must be a number or empty"], dialog.ValidationContext.Text);
        dialog.Universes[2].EditUid = "";
        Assert.True(await dialog.ValidationContext.Valid.FirstAsync());

        // Editing a device in the dialog does not count its own address as listed.
        var edit = new AddDeviceDialogViewModel(section.Devices.Select(d => d.IpAddress), device);
        // Passing the device fills the dialog from it: four ports and a first universe of 1.
        // Address .11 stays valid even though it is listed.
        Assert.Equal(4, edit.SelectedPortCount);
        Assert.Equal("1", edit.Universes[0].EditUid);
        Assert.True(await edit.ValidationContext.Valid.FirstAsync());
    }

    [AvaloniaFact]
    public async Task Delete_removes_only_after_confirmation()
    {
        var (_, section) = await OpenDevices();
        var kept = Device(section, "192.0.2.11");
        var removed = Device(section, "192.0.2.12");
        string? asked = null;
        // The kept device's handler answers no; the removed device's handler answers yes and keeps
        // the message it was shown.
        kept.ConfirmRemove.RegisterHandler(context => context.SetOutput(false));
        removed.ConfirmRemove.RegisterHandler(context =>
        {
            asked = context.Input.Message;
            context.SetOutput(true);
        });

        await kept.DeleteDeviceCommand.Execute();
        await removed.DeleteDeviceCommand.Execute();

        // Only the confirmed delete goes through, leaving one row.
        await TestWait.Until(() => section.DynDevices.Count == 1);
        // The remaining row is the same object as before, not a rebuilt one.
        Assert.Same(kept, section.DynDevices.Single());
        Assert.Null(Stored("192.0.2.12"));
        Assert.NotNull(Stored("192.0.2.11"));
        Assert.Contains("192.0.2.12", asked);
    }

    [AvaloniaFact]
    public async Task Sorting_by_ip_descending_reverses_the_numeric_order()
    {
        var (_, section) = await OpenDevices();
        section.AddDialog.RegisterHandler(context =>
        {
            // Only the address is set; the rest of the dialog keeps its defaults.
            context.Input.IpAddress = "192.0.2.9";
            context.SetOutput(context.Input);
        });
        await section.AddDeviceCommand.Execute();
        // A device the controller reports without an address comes first, and last when descending.
        await Host.Link.PublishAsync("ccx/project/devices/9", """{"Id":9,"Name":"Spare","IPAddress":null,"Universes":[]}""");
        await TestWait.Until(() => section.DynDevices.Count == 4);
        Assert.Equal([null, "192.0.2.9", "192.0.2.11", "192.0.2.12"], section.DynDevices.Select(d => d.IpAddress));

        section.SortMode = DevicesSortMode.IpDescending;
        // RunJobs processes pending UI thread work before the order is read.
        Dispatcher.UIThread.RunJobs();

        // Descending reverses the whole list, so the null address goes last.
        Assert.Equal(["192.0.2.12", "192.0.2.11", "192.0.2.9", null], section.DynDevices.Select(d => d.IpAddress));
    }

    [AvaloniaFact]
    public async Task Section_view_shows_the_cards_and_the_edit_dialog_in_the_main_dialog_host()
    {
        // The try and finally close the window even when an assert fails, so it does not stay open
        // into later tests.
        var (window, screen) = await ShowServiceScreen();
        try
        {
            await ShowAndEditInTheDialog(window, screen);
        }
        finally
        {
            window.Close();
        }
    }

    private async Task ShowAndEditInTheDialog(MainWindow window, MainServiceViewModel screen)
    {
        var section = screen.Sections.OfType<DevicesSectionViewModel>().Single();
        // Selecting the section makes the window show its view.
        screen.SelectedSection = section;
        await TestWait.Until(() => section.DynDevices.Count == 2);
        // Lets the UI thread build the device cards before the visual tree is searched.
        Dispatcher.UIThread.RunJobs();

        var view = window.GetVisualDescendants().OfType<DevicesSectionView>().Single();
        Assert.Equal(2, view.GetVisualDescendants().OfType<DeviceView>().Count());
        var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("192.0.2.11", texts);
        Assert.Contains("Roof node", texts);

        // The pencil's command opens the dialog filled with the device; a duplicate address disables Save.
        var editing = section.EditDeviceCommand.Execute(Device(section, "192.0.2.12")).ToTask();
        Dispatcher.UIThread.RunJobs();
        var dialogView = window.GetVisualDescendants().OfType<AddDeviceDialogView>().Single();
        var dialog = Assert.IsType<AddDeviceDialogViewModel>(dialogView.DataContext);
        Assert.Equal("Roof node", dialog.Name);
        // Save is the dialog's default button.
        var save = dialogView.GetVisualDescendants().OfType<Button>().First(b => b.IsDefault);
        // The dialog is filled with the device's own address, so it starts valid.
        Assert.True(save.IsEnabled);
        dialog.IpAddress = "192.0.2.11";
        // RunJobs lets the new validation state reach the button before IsEnabled is read.
        Dispatcher.UIThread.RunJobs();
        Assert.False(save.IsEnabled);

        dialog.IpAddress = "192.0.2.13";
        Dispatcher.UIThread.RunJobs();
        // Runs the button's command with its parameter, as a click would.
        save.Command!.Execute(save.CommandParameter);
        await editing;
        // Id 2 now holds the new address and the same name, so the device was edited in place.
        await TestWait.Until(() => Stored("192.0.2.13") is { Id: 2, Name: "Roof node" });
    }
}
