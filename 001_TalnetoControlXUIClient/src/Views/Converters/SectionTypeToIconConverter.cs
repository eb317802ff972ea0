/*
 * Picks the Material icon for an entry in the section list by looking up the entry's runtime class
 * name in a fixed table. Any other value gets a generic list icon.
 */
using System.Globalization;
using Avalonia.Data.Converters;
using Material.Icons;

namespace Talneto.ControlX.UIClient.Views.Converters;

/// <summary>
/// The icon of a section in the section list, chosen by the section view model's type name.
/// </summary>
public class SectionTypeToIconConverter : IValueConverter
{
    /// <summary>
    /// Keys are the plain runtime type name without its namespace. Renaming a view model class
    /// therefore drops it to the default icon, and a subclass has its own name, so it does not
    /// inherit its base class's entry.
    /// </summary>
    private static readonly Dictionary<string, MaterialIconKind> Icons = new()
    {
        ["DashboardViewModel"] = MaterialIconKind.ViewDashboard,
        ["ActionsSectionViewModel"] = MaterialIconKind.PlaylistPlay,
        ["UniversesSectionViewModel"] = MaterialIconKind.Grid,
        ["RastersSectionViewModel"] = MaterialIconKind.ImageArea,
        ["DevicesSectionViewModel"] = MaterialIconKind.Devices,
        ["SchedulerSectionViewModel"] = MaterialIconKind.CalendarClock,
        ["HistoryManagerViewModel"] = MaterialIconKind.History,
        ["ServiceModeSectionViewModel"] = MaterialIconKind.Wrench,
        ["SettingsViewModel"] = MaterialIconKind.Cog,
        ["ImportExportViewModel"] = MaterialIconKind.SwapVertical,
    };

    /// <summary>
    /// Null and every unlisted type fall back to FormatListBulleted. For example, a
    /// SchedulerSectionViewModel maps to CalendarClock and any other object maps to the bullet
    /// list.
    /// </summary>
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value != null && Icons.TryGetValue(value.GetType().Name, out var kind) ? kind : MaterialIconKind.FormatListBulleted;

    /// <summary>
    /// The icon is display-only; a two-way binding to this converter throws.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
