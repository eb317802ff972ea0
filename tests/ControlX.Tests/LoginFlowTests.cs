/*
 * Runs the app's login flow through its view models against the host: logging in, picking the
 * service, reading its status, working its scheduler, player and group switches, and logging out.
 * Static helpers build a MainViewModel over a given client and settings and carry it through the
 * login and service pages; other test classes reuse them. Each step waits with TestWait.Until
 * because page changes and data arrive asynchronously over MQTT. Remembered logins are checked
 * through ControlXClientStorage, whose settings are reloaded into a second main view model.
 */
using System.Reactive.Linq;
using Avalonia.Headless.XUnit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Settings;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.LocalizationService.Core.Localization;

namespace ControlX.Tests;

/// <summary>Log in, pick the service, work its switches and log out, through the app's view models against the stand-in.</summary>
public class LoginFlowTests : StandInSession
{
    protected override Setup Prepare => Setup.Host;

    /// <summary>A main view model with a client that is never logged in (for the shell's tests).</summary>
    internal static MainViewModel NewMain(UserSettings settings) =>
        NewMain(new MqttClientService(NullLoggerFactory.Instance, NullLogger<MqttClientService>.Instance), settings);

    /// <summary>
    /// Builds a minimal service provider holding only the snackbar service and the fake update
    /// checker. When no settings are passed, a new UserSettings is used.
    /// </summary>
    internal static MainViewModel NewMain(MqttClientService client, UserSettings? settings = null) =>
        new(settings ?? new UserSettings(), client, new ServiceCollection().AddSingleton<SnackbarService>()
            .AddSingleton<Talneto.ControlX.UIClient.ViewModels.Utils.IUpdateChecker, Talneto.ControlX.UIClient.ViewModels.Utils.FakeUpdateChecker>().BuildServiceProvider());

    /// <summary>
    /// Fills in the login page, then waits until the select page lists the hall service with its
    /// display name, so callers always get a populated list.
    /// </summary>
    internal static async Task<SelectServiceViewModel> LogIn(MainViewModel main, int port, string password = "cx")
    {
        var login = Assert.IsType<LoginViewModel>(main.ContentViewModel);
        login.Host = "127.0.0.1";
        login.Port = port;
        login.Username = "cx";
        login.Password = password;
        await login.LoginCommand.Execute();
        await TestWait.Until(() => main.ContentViewModel is SelectServiceViewModel select
                                   && select.Services.Any(s => s.Name == "hall" && s.ServiceName == "Main hall"));
        // A cast is used here because the pattern variable from the wait lambda is out of scope.
        return (SelectServiceViewModel)main.ContentViewModel!;
    }

    internal static async Task<MainServiceViewModel> Open(MainViewModel main, SelectServiceViewModel select)
    {
        // Opening a service replaces the content with the service screen, which the IsType
        // assertion checks and returns.
        await select.OpenServiceCommand.Execute(select.Services.Single(s => s.Name == "hall"));
        return Assert.IsType<MainServiceViewModel>(main.ContentViewModel);
    }

    [AvaloniaFact]
    public async Task Login_lists_the_stand_ins_service()
    {
        var main = NewMain(Client);
        var select = await LogIn(main, Host.TcpPort);

        Assert.True(main.IsLogined);
        Assert.Equal("1.0.0-standin", select.Services.Single().VersionControlX);
    }

    [AvaloniaFact]
    public async Task Wrong_password_shows_the_refusal_and_an_empty_host_is_refused()
    {
        var main = NewMain(Client);
        var login = Assert.IsType<LoginViewModel>(main.ContentViewModel);
        login.Username = "cx";
        // With only the username filled in, the login is refused with the empty-fields message.
        await login.LoginCommand.Execute();
        Assert.Equal(LocalizationManager.Localizer["LoginFieldsEmpty"], login.Message);

        login.Host = "127.0.0.1";
        login.Port = Host.TcpPort;
        login.Password = "wrong";
        await login.LoginCommand.Execute();

        Assert.Equal(LocalizationManager.Localizer["LoginBadUsernameOrPassword"], login.Message);
        // A refused login leaves the same login page in place.
        Assert.Same(login, main.ContentViewModel);
        Assert.False(main.IsLogined);
    }

    [AvaloniaFact]
    public async Task Opened_service_shows_version_and_switch_states()
    {
        var screen = await OpenScreen(NewMain(Client));

        Assert.Equal("1.0.0-standin", screen.Version);
        Assert.Equal($"mqtt://127.0.0.1:{Host.TcpPort}", screen.ServiceUrl);
        Assert.Equal("cx", screen.UserEmail);
        Assert.Equal("Main hall", screen.ServiceName);
        Assert.False(screen.IsMultiplayerEnabled);
        Assert.False(screen.IsSchedulerEnabled);
        // Session state, last error and memory usage arrive after the service opens, so they are
        // waited for rather than asserted at once.
        await TestWait.Until(() => screen.IsInActiveSession && screen.LastErrorText != "" && screen.MemoryUsage != "");
    }

    [AvaloniaFact]
    public async Task Groups_overview_switches_a_playing_scenario_off_on_the_stand_in()
    {
        var screen = await OpenScreen(NewMain(Client));
        // Picks a task that is active and has a level above zero. SetZero should then bring the
        // host's action at the task's Order index down to level zero.
        await TestWait.Until(() => screen.Groups.Any(g => g.PlayerTasks.Any(t => t.IsActive && t.Level > 0)));
        var group = screen.Groups.First(g => g.PlayerTasks.Any(t => t.IsActive && t.Level > 0));
        var task = group.PlayerTasks.First(t => t.IsActive && t.Level > 0);

        await task.SetZeroCommand.Execute();

        await TestWait.Until(() => Host.Groups.Groups.Single(g => g.Id == group.Id).Actions[task.Order].Level == 0);
    }

    [AvaloniaFact]
    public async Task Scheduler_and_player_switches_round_trip_through_the_stand_in()
    {
        var screen = await OpenScreen(NewMain(Client));

        await screen.ToggleSchedulerCommand.Execute(true);
        await screen.ToggleMultiplayerCommand.Execute(true);
        await TestWait.Until(() => screen.IsSchedulerEnabled && screen.IsMultiplayerEnabled);
        Assert.True(Host.Controller.SchedulerOn);
        // Turning the player on shows up on the host as DMX state 1.
        Assert.Equal(1, Host.Controller.DmxState);

        await screen.ToggleSchedulerCommand.Execute(false);
        await TestWait.Until(() => !screen.IsSchedulerEnabled);
        Assert.False(Host.Controller.SchedulerOn);
    }

    [AvaloniaFact]
    public async Task Select_service_returns_to_the_list_and_logout_to_the_login_page()
    {
        var main = NewMain(Client);
        var select = await LogIn(main, Host.TcpPort);
        await Open(main, select);

        await main.SelectServiceCommand.Execute();
        // Going back to the list reuses the same select view model rather than creating a new one.
        Assert.Same(select, main.ContentViewModel);

        await main.LogoutCommand.Execute();
        await TestWait.Until(() => main.ContentViewModel is LoginViewModel && !main.IsLogined);
    }

    [AvaloniaFact]
    public async Task Remember_me_fills_the_login_fields_at_the_next_start()
    {
        var main = NewMain(Client);
        main.IsRememberMe = true;
        await LogIn(main, Host.TcpPort);
        // Switching remember-me off and on again after logging in must not lose the login, because
        // the next start still finds it.
        main.IsRememberMe = false;
        main.IsRememberMe = true;

        // A second main view model, built from the stored settings, acts as the app's next start.
        var next = NewMain(Client, ControlXClientStorage.LoadObject<UserSettings>(MainViewModel.UserSettingsKey));
        var login = Assert.IsType<LoginViewModel>(next.ContentViewModel);
        Assert.True(next.IsRememberMe);
        Assert.Equal(("127.0.0.1", Host.TcpPort, "cx"), (login.Host, login.Port, login.Username));

        next.IsRememberMe = false;
        // Turning remember-me off clears the stored login at once.
        Assert.Null(ControlXClientStorage.LoadObject<UserSettings>(MainViewModel.UserSettingsKey)!.RememberedLogin);
        // Turned on again without logging in, it keeps the remembered login.
        next.IsRememberMe = true;
        Assert.Equal("cx", ControlXClientStorage.LoadObject<UserSettings>(MainViewModel.UserSettingsKey)!.RememberedLogin?.Username);
    }
}
