using Avalonia;
using Avalonia.Headless;
using ReactiveUI.Avalonia;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;

[assembly: AvaloniaTestApplication(typeof(ControlX.Tests.HeadlessApp))]
// One App and one UI thread for the whole run: ReactiveUI keeps the main-thread scheduler it first sees.
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]
// Several tests show a MainWindow, whose DialogHost "MainDialogHost" must be the only one open.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ControlX.Tests;

/// <summary>The app's real App on Avalonia's headless platform; settings go to a folder of the test run.</summary>
public static class HeadlessApp
{
    public static AppBuilder BuildAvaloniaApp()
    {
        ControlXClientStorage.Folder = Path.Combine(Path.GetTempPath(), "controlx-tests-" + Guid.NewGuid().ToString("N"));
        return AppBuilder.Configure<App>()
            .UseReactiveUI(_ => { })
            // Skia drawing, so bitmaps (e.g. the rasters' images) hold real pixels.
            .UseSkia()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });
    }
}
