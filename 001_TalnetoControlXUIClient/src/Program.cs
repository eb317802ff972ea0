using Avalonia;
using Avalonia.Logging;
using ReactiveUI.Avalonia;
using Velopack;

namespace Talneto.ControlX.UIClient;

public static class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Velopack handles its install/update hooks first and may exit or restart the process.
        VelopackApp.Build().Run();

        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace()
            // The trace sink is wrapped so App.RegisterServices' name-scope filters apply to it.
            .AfterSetup(_ => Logger.Sink = new NameScopeServiceDiagnosticMessageFilter(Logger.Sink))
            .UseReactiveUI(_ => { });
}
