using Avalonia.Controls;
using Avalonia.Threading;
using ControlXController;
using Microsoft.Extensions.Logging.Abstractions;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.ViewModels;

namespace ControlX.Tests;

/// <summary>The in-process stand-in on a free loopback port, a client logged in to it over TCP as "cx", and its service "hall".</summary>
public abstract class StandInSession : IAsyncLifetime
{
    protected ControllerHost Host = null!;
    protected readonly MqttClientService Client = new(NullLoggerFactory.Instance, NullLogger<MqttClientService>.Instance);
    protected ControlXService Service = null!;

    /// <summary>How far <see cref="InitializeAsync"/> goes: the stand-in only, also the login, or also the service (the default).</summary>
    protected virtual Setup Prepare => Setup.Service;

    protected enum Setup { Host, Login, Service }

    public virtual async ValueTask InitializeAsync()
    {
        Host = await ControllerHost.StartAsync(new ControllerOptions());
        if (Prepare >= Setup.Login)
            await LogIn();
        if (Prepare == Setup.Service)
            Service = await Client.CreateControlXService("hall");
    }

    public virtual async ValueTask DisposeAsync()
    {
        if (Service != null)
            await Service.Stop();
        await Client.Logout();
        await Host.DisposeAsync();
    }

    protected Task<MqttLoginResult> LogIn() =>
        Client.LoginAsync(new LoginOptions { Host = "127.0.0.1", Port = Host.TcpPort, Username = "cx", Password = "cx" });

    /// <summary>A shown MainWindow whose app view model has logged in to the stand-in and opened its service screen.</summary>
    protected async Task<(MainWindow Window, MainServiceViewModel Screen)> ShowServiceScreen()
    {
        var main = LoginFlowTests.NewMain(Client);
        var window = new MainWindow { DataContext = main, Width = 1200, Height = 800 };
        window.Show();
        return (window, await OpenScreen(main));
    }

    /// <summary>The service screen that the app's view model opens once it has logged in to the stand-in.</summary>
    protected async Task<MainServiceViewModel> OpenScreen(MainViewModel main) =>
        await LoginFlowTests.Open(main, await LoginFlowTests.LogIn(main, Host.TcpPort));

    /// <summary>A shown window of the given size holding the content, with its posted work run.</summary>
    protected static Window Show(object content, double width, double height)
    {
        var window = new Window { Content = content, Width = width, Height = height };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        return window;
    }
}
