/*
 * Lets XAML bind a property to a named value of the shared layout view model in both directions,
 * so user changes flow back and get saved.
 */
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;

namespace Talneto.ControlX.UIClient.LayoutManager;

public sealed class LayoutManagerExtension(string key) : MarkupExtension
{
    public string Key { get; set; } = key;
    public IValueConverter Converter { get; set; }

    /// <summary>
    /// A null Key falls back to an empty path. The optional Converter is passed through unchanged.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) => new ReflectionBindingExtension(Key ?? "")
    {
        Mode = BindingMode.TwoWay,
        Source = LayoutManagerCoreViewModel.Instance,
        Converter = Converter,
    }.ProvideValue(serviceProvider);
}
