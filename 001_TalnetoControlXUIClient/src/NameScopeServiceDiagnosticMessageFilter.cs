using Avalonia.Logging;

namespace Talneto.ControlX.UIClient;

/// <summary>
/// One diagnostic message on its way to the log; a filter sets <see cref="IsFilter"/> to drop it.
/// </summary>
public class NameScopeServiceDiagnosticMessage(string message)
{
    public string Message { get; } = message;

    public bool IsFilter { get; set; }
}

/// <summary>
/// Log sink that passes every Avalonia log message through <see cref="Filters"/> before handing
/// it on to the sink it wraps (App.RegisterServices adds the name-scope filter).
/// </summary>
public class NameScopeServiceDiagnosticMessageFilter(ILogSink? inner) : ILogSink
{
    public static ICollection<Action<NameScopeServiceDiagnosticMessage>> Filters { get; } =
        new List<Action<NameScopeServiceDiagnosticMessage>>();

    public bool IsEnabled(LogEventLevel level, string area) => inner?.IsEnabled(level, area) ?? false;

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate)
    {
        if (!IsFiltered(messageTemplate))
            inner?.Log(level, area, source, messageTemplate);
    }

    public void Log(LogEventLevel level, string area, object? source, string messageTemplate,
        params object?[] propertyValues)
    {
        if (!IsFiltered(messageTemplate))
            inner?.Log(level, area, source, messageTemplate, propertyValues);
    }

    private static bool IsFiltered(string message)
    {
        var diagnostic = new NameScopeServiceDiagnosticMessage(message);
        foreach (var filter in Filters)
            filter(diagnostic);
        return diagnostic.IsFilter;
    }
}
