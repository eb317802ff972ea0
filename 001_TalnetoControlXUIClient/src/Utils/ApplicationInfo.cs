using System.Diagnostics;
using System.Reflection;

namespace Talneto.ControlX.UIClient.Utils;

/// <summary>
/// Provides information about the application's version.
/// </summary>
public static class ApplicationInfo
{
    private static string? _version;

    /// <summary>
    /// Gets the version of the application.
    /// </summary>
    public static string Version => _version ??= GetApplicationVersion();

    /// <summary>
    /// Retrieves the application version from the assembly metadata.
    /// </summary>
    private static string GetApplicationVersion()
    {
        var assembly = Assembly.GetExecutingAssembly();
        var location = assembly.Location;

        // Location is empty when the assembly is loaded without a file, for example from a
        // single-file bundle, so the assembly version is used instead.
        if (string.IsNullOrEmpty(location))
        {
            return assembly.GetName().Version?.ToString()??"0.0.0";
        }

        var fileVersionInfo = FileVersionInfo.GetVersionInfo(location);
        // The file version is preferred because it can carry more detail than the assembly
        // version.
        return fileVersionInfo.FileVersion ?? "0.0.0";
    }
}
