using Avalonia.Data;
using Avalonia.Markup.Xaml;

namespace Talneto.LocalizationService.Core.Localization;

/// <summary>
/// <c>{loc:Localize Key}</c>: a one-way binding to <c>LocalizationManager.Localizer[Key]</c>, so the
/// text follows language switches.
/// </summary>
public class LocalizeExtension(string key) : MarkupExtension
{
    public string Key { get; set; } = key;

    public override object ProvideValue(IServiceProvider serviceProvider) => new ReflectionBinding($"[{Key}]")
    {
        Mode = BindingMode.OneWay,
        Source = LocalizationManager.Localizer,
    };
}
