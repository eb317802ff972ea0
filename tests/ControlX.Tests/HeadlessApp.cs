using Avalonia;
using Avalonia.Headless;
using ReactiveUI.Avalonia;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;

[assembly: AvaloniaTestApplication(typeof(ControlX.Tests.HeadlessApp))]

namespace ControlX.Tests;

/// <summary>The app's real App on Avalonia's headless platform; settings go to a folder of the test run.</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        ControlXClientStorage.Folder = Path.Combine(Path.GetTempPath(), "controlx-tests-" + Guid.NewGuid().ToString("N"));
        return AppBuilder.Configure<App>()
            .UseReactiveUI(_ => { })
            .UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }
}
