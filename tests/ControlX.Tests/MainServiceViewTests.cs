using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ControlXController;
using Microsoft.Extensions.Logging.Abstractions;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Views;

namespace ControlX.Tests;

/// <summary>The merged service screen on the headless platform, showing the stand-in's service.</summary>
public class MainServiceViewTests : IAsyncLifetime
{
    private ControllerHost _host = null!;
    private readonly MqttClientService _client = new(NullLoggerFactory.Instance, NullLogger<MqttClientService>.Instance);

    public async ValueTask InitializeAsync() => _host = await ControllerHost.StartAsync(new ControllerOptions());

    public async ValueTask DisposeAsync()
    {
        await _client.Logout();
        await _host.DisposeAsync();
    }

    [AvaloniaFact]
    public async Task Service_screen_loads_with_its_sections_status_bar_and_switches()
    {
        var main = LoginFlowTests.NewMain(_client);
        var window = new MainWindow { DataContext = main, Width = 1200, Height = 800 };
        window.Show();
        var screen = await LoginFlowTests.Open(main, await LoginFlowTests.LogIn(main, _host.TcpPort));
        await TestWait.Until(() => screen.IsInActiveSession);
        Dispatcher.UIThread.RunJobs();

        var view = window.GetVisualDescendants().OfType<MainServiceView>().Single();
        var sectionList = view.GetVisualDescendants().OfType<ListBox>().Single(l => l.ItemsSource == screen.Sections);
        Assert.Equal(screen.Sections.Count, sectionList.ItemCount);
        var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(screen.Version, texts);
        Assert.Contains(screen.ServiceUrl, texts);
        Assert.Contains(screen.Title, texts);
        Assert.True(view.IsEnabled);

        // Simple mode swaps the switches for On/Off texts.
        var switches = view.GetVisualDescendants().OfType<ToggleSwitch>().ToList();
        Assert.Equal(2, switches.Count(s => s.IsEffectivelyVisible));
        LayoutManagerCoreViewModel.Instance.IsSimpleMode = true;
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(switches, s => s.IsEffectivelyVisible);
        LayoutManagerCoreViewModel.Instance.IsSimpleMode = false;
        window.Close();
    }
}
