using Avalonia.Data.Converters;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.Views.Converters;

public static class ToolTipConverters
{
    /// <summary>A port's tip, e.g. "Port 2, Universe: 3"; a port without a universe shows "-".</summary>
    public static readonly IValueConverter PortToToolTipConverter = new FuncValueConverter<PortViewModel?, string?>(port =>
        port is null
            ? null
            : $"{LocalizationManager.Localizer["Port"]} {port.Index}, {LocalizationManager.Localizer["UniverseIdCol"]} {port.Uid?.ToString() ?? "-"}");
}
