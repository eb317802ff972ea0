/*
 * Tests the Settings section's view model and its IP-selection dialog against the in-process
 * controller. OpenSettings logs in, opens the service "hall" and waits until every setting the
 * view model reads has arrived; only then does it build the view model, using a fake update
 * checker unless a test passes one. Tests change a property or run a command, then poll both the
 * service and the controller's stored settings for the round trip. Text looks up localized
 * strings, so the asserts follow the current language.
 */
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlXController;
using Material.Styles.Controls;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.ControlX.UIClient.ViewModels.Utils;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Dialogs;
using Talneto.ControlX.UIClient.Views.Sections;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using Velopack;

namespace ControlX.Tests;

/// <summary>The Settings section and its dialogs through the real view models, against the in-process stand-in.</summary>
public class SettingsTests : StandInSession
{
    /// <summary>
    /// Only the controller is started by the base class; OpenSettings handles the login and the
    /// service.
    /// </summary>
    protected override Setup Prepare => Setup.Host;

    /// <summary>Logs in, opens the stand-in's service and, once its settings have arrived, builds the section.</summary>
    private async Task<(ControlXService Service, SettingsViewModel Settings)> OpenSettings(IUpdateChecker? updateChecker = null)
    {
        await LogIn();
        var service = await Client.CreateControlXService("hall");
        // UseArtNetSync must also be true, which is the controller's initial value as the sync
        // test asserts.
        await TestWait.Until(() => service.Timeout != null && service.PartSize != null && service.AvailableIp != null
                                   && service.ArtNetIpAddress != null && service.UseArtNetSync && service.ServiceName != null);
        return (service, new SettingsViewModel(service, new SnackbarService(), updateChecker ?? new FakeUpdateChecker()));
    }

    /// <summary>
    /// Looks the key up in the current localizer.
    /// </summary>
    private static string Text(string key) => LocalizationManager.Localizer[key];

    [AvaloniaFact]
    public async Task Toggling_sync_and_broadcast_round_trips_through_the_controller()
    {
        var (service, settings) = await OpenSettings();
        Assert.True(settings.ArtNetUseSync);
        Assert.False(settings.ArtNetUseBroadcast);

        settings.ArtNetUseSync = false;
        settings.ArtNetUseBroadcast = true;

        // The controller stores the flags as the strings "False" and "True".
        await TestWait.Until(() => Host.Settings["sync"] == "False" && Host.Settings["broadcast"] == "True"
                                   && !service.UseArtNetSync && service.UseArtNetBroadcast);
        // The echo does not bounce the values back.
        await Task.Delay(300);
        Assert.False(settings.ArtNetUseSync);
        Assert.True(settings.ArtNetUseBroadcast);
        Assert.Equal("False", Host.Settings["sync"]);
    }

    [AvaloniaFact]
    public async Task Ip_dialog_lists_the_controllers_interfaces_and_the_chosen_one_becomes_the_art_net_ip()
    {
        var (_, settings) = await OpenSettings();
        // The addresses the controller reports, in their order, which the dialog must list
        // unchanged.
        var expected = SettingsSimulation.AvailableIps().Select(i => i.Address).ToList();
        LanInfoDto? chosen = null;
        SelectIpDialogViewModel? dialog = null;
        // Stands in for SettingsView's handler: shows (activates) the dialog and closes it with a choice.
        settings.SelectIpDialog.RegisterHandler(async context =>
        {
            // The dialog is built from the interaction's input, as the view's handler would do.
            dialog = new SelectIpDialogViewModel(context.Input);
            using (dialog.Activator.Activate())
            {
                // The dialog's result is awaited while its activator is active.
                await TestWait.Until(() => dialog.OperationResult == Text("DataReady"));
            }
            // Picking an address other than the current one makes the change observable; the first
            // address is the fallback.
            chosen = dialog.LanInfoCollection!.FirstOrDefault(i => i.Address != settings.ArtNetIpAddress.Address)
                     ?? dialog.LanInfoCollection!.First();
            // Setting the output completes the interaction with the chosen address for
            // SelectIpAddressCommand.
            context.SetOutput(chosen);
        });

        await settings.SelectIpAddressCommand.Execute().ToTask();

        Assert.Equal(expected, dialog!.LanInfoCollection!.Select(i => i.Address));
        await TestWait.Until(() => Host.Settings["ip"] == chosen!.Address && settings.ArtNetIpAddress.Address == chosen.Address);
        // Same, not Equal: the selected address must be the very instance held in AvailableIps.
        Assert.Same(settings.AvailableIps.Single(i => i.Address == chosen!.Address), settings.ArtNetIpAddress);
    }

    [AvaloniaFact]
    public async Task A_cancelled_ip_request_reports_its_reason()
    {
        var (service, settings) = await OpenSettings();
        var dialog = new SelectIpDialogViewModel(new SelectIpDialogParam(service, settings.AvailableIps));
        // A 2 s delay keeps the request pending long enough to cancel it.
        Host.Settings.AvailableIpsDelay = TimeSpan.FromSeconds(2);
        var executing = false;
        dialog.GetAvailableIpsCommand.IsExecuting.Subscribe(e => executing = e);

        var request = dialog.GetAvailableIpsCommand.Execute().ToTask();
        // Cancelling only once the command reports that it is executing makes sure the request is
        // in flight.
        await TestWait.Until(() => executing);
        await dialog.CancelCommand.Execute().ToTask();
        await request;

        // The service maps a cancelled request to Timeout (ServiceSettingsService.GetAvailableIps).
        Assert.Equal(Text("DataTimeout"), dialog.OperationResult);
        // After the cancel, the dialog keeps as many addresses as the settings list held.
        Assert.Equal(settings.AvailableIps.Count, dialog.LanInfoCollection!.Count);
    }

    [AvaloniaFact]
    public async Task Timeout_outside_1_to_9_is_refused_and_5_is_applied_with_the_part_size()
    {
        var (service, settings) = await OpenSettings();

        // Both 0 and 10 lie outside 1-9; each must disable the command and leave the named
        // validation error.
        foreach (var refused in new[] { "0", "10" })
        {
            settings.Timeout = refused;
            Assert.False(await settings.ApplyPartsizeTimeoutCommand.CanExecute.FirstAsync());
            Assert.False(settings.ValidationContext.IsValid);
            Assert.Contains("invalid timeout", settings.ValidationContext.GetErrors(nameof(settings.Timeout)));
        }

        settings.Timeout = "5";
        settings.PartSize = 4096;
        Assert.True(settings.ValidationContext.IsValid);
        await settings.ApplyPartsizeTimeoutCommand.Execute().ToTask();

        // The service applies both values, and the controller stores them as strings.
        await TestWait.Until(() => service.Timeout == 5 && service.PartSize == 4096);
        Assert.Equal("5", Host.Settings["timeout"]);
        Assert.Equal("4096", Host.Settings["partsize"]);
        Assert.Equal("5", settings.Timeout);
    }

    [AvaloniaFact]
    public async Task Renaming_the_service_reaches_the_service_list()
    {
        var (_, settings) = await OpenSettings();
        // Before the name is edited, the apply command is disabled.
        Assert.False(await settings.ApplyServiceNameCommand.CanExecute.FirstAsync());

        settings.EditServiceName = "Stage";
        await settings.ApplyServiceNameCommand.Execute().ToTask();

        // The rename must reach the client's list of available services as well as the controller.
        await TestWait.Until(() => Client.AvailableServices.Single(s => s.Name == "hall").ServiceName == "Stage");
        Assert.Equal("Stage", Host.Controller.ServiceName);
        Assert.Equal("Stage", settings.EditServiceName);
    }

    [AvaloniaFact]
    public async Task Update_check_of_a_build_that_is_not_installed_ends_in_the_CheckUpdateError_snackbar()
    {
        // As Program.Main does; this test process is not an installed (packed) build.
        VelopackApp.Build().Run();
        // Points the update feed at a directory under the temp path.
        Environment.SetEnvironmentVariable(UpdateChecker.FeedVariable, Path.Combine(Path.GetTempPath(), "controlx-no-feed"));
        var (_, settings) = await OpenSettings(new UpdateChecker());
        // The host takes the main snackbar host's name, so SnackbarService messages appear in it;
        // it is shown in a window.
        var snackbars = new SnackbarHost { HostName = SnackbarService.MainSnackbarHost };
        var window = new Window { Content = snackbars };
        window.Show();

        // The command fails with some exception, and the test does not fix its type.
        await Assert.ThrowsAnyAsync<Exception>(() => settings.CheckUpdatesCommand.Execute().ToTask());

        // The failure is also reported to the user as the CheckUpdateError snackbar.
        await TestWait.Until(() => snackbars.SnackbarModels.Any(m => Equals(m.Content, Text("CheckUpdateError"))));
        Assert.False(settings.IsUpdateAvailable);
        window.Close();
    }
}
