using System.Reflection;

namespace Talneto.LocalizationService.Core.Localization;

/// <summary>
/// Entry point of the localization: one shared <see cref="Localizer"/> whose strings come from the
/// JSON resources embedded in the named assembly.
/// </summary>
public static class LocalizationManager
{
    public static Localizer Localizer { get; } = new Localizer();

    /// <summary>
    /// Loads the strings of <paramref name="assemblyName"/> and makes <paramref name="defaultCulture"/>
    /// both the current language and the fallback for keys a language lacks.
    /// </summary>
    public static void Initialize(string assemblyName, string defaultCulture)
    {
        Localizer.Initialize(Assembly.Load(assemblyName), defaultCulture);
    }
}
