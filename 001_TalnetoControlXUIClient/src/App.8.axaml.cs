/*
 * Builds parts of the UI in code: a filter that hides name-scope diagnostics about re-registered
 * template parts, a snackbar supporting-text element and host theme, fixed brushes, a
 * value-to-brush converter, and a data template that draws each service-mode address item as a
 * bordered row. Several builders call FindResource at the moment they run. The resources they name
 * must already be reachable then, and the address view also expects the converter under the key
 * "BrushFromValueConverter".
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Converters;

using Material.Styles.Controls;

using Microsoft.Extensions.DependencyInjection;

using ReactiveUI;

using System.Linq;

// ReSharper disable RedundantAssignment

namespace Talneto.ControlX.UIClient;

public partial class App : Avalonia.Application
{
    public override void RegisterServices()
    {
        base.RegisterServices();

        // Only messages containing both substrings are marked as filtered. Every other diagnostic
        // message passes through unchanged.
        NameScopeServiceDiagnosticMessageFilter.Filters
            .Add(ignoreMessages =>
            {
                if (
                    ignoreMessages.Message.Contains("Re-registering name")
                    && ignoreMessages.Message.Contains("Template part"))
                {
                    ignoreMessages.IsFilter = true;
                }
            });
    }

    private Control BuildSnackbarSupportingText(INameScope nameScope)
    {
        var textBlock = new TextBlock
        {
            Name = "PART_SnackbarSupportingText",
        };
        // Registers the element in the supplied scope so a lookup by this part name finds it.
        nameScope.Register("PART_SnackbarSupportingText", textBlock);

        textBlock.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
        // A Binding with no path binds Text to the DataContext itself.
        textBlock.Bind(TextBlock.TextProperty, new Binding());
        // The nullable cast means a missing resource leaves the theme null instead of throwing.
        textBlock.SetValue(
            StyledElement.ThemeProperty,
            (ControlTheme?)this.FindResource("MaterialSnackbarHostSupportingTextBlock"),
            BindingPriority.Template);

        return textBlock;
    }

    private ControlTheme BuildSnackbarHostTheme()
    {
        // BasedOn is resolved once, here. If the resource is absent, the theme has no base.
        return new ControlTheme
        {
            TargetType = typeof(SnackbarHost),
            BasedOn = (ControlTheme?)this.FindResource("MyMaterialSnackbarHost"),
        };
    }

    private static IBrush BuildDarkGoldenrodBrush()
    {
        return new ImmutableSolidColorBrush(0xFFB8860Bu);
    }

    private static IBrush BuildYellowBrush()
    {
        return new ImmutableSolidColorBrush(0xFFFFFF00u);
    }

    private BrushFromValueConverter BuildBrushFromValueConverter()
    {
        return new BrushFromValueConverter
        {
            OffBrush = (IBrush)this.FindResource("MaterialDividerBrush")!,
            OnBrush = new ImmutableSolidColorBrush(0xFF87CEFAu),
        };
    }

    private IDataTemplate BuildServiceModeAddressTemplate()
    {
        // Both template arguments are ignored. Each item gets a fresh view whose bindings resolve
        // against that item as DataContext.
        return new FuncDataTemplate<ServiceModeAddressViewModel>((_, _) => this.BuildServiceModeAddressView());
    }

    private Control BuildServiceModeAddressView()
    {
        var border = new Border
        {
            Margin = new Thickness(2),
            Padding = new Thickness(0),
            BorderThickness = new Thickness(1),
        };
        // The border colour follows Value through the converter taken from application resources.
        border.Bind(Border.BorderBrushProperty, new Binding("Value")
        {
            Converter = (IValueConverter?)this.FindResource("BrushFromValueConverter"),
        });
        border.Background = new ImmutableSolidColorBrush(0x00FFFFFFu);
        border.CornerRadius = new CornerRadius(0);

        var dockPanel = new DockPanel();
        border.Child = dockPanel;
        dockPanel.Classes.Add("AddressContainer");

        var textStyle = new Style(x => x.OfType<TextBlock>());
        textStyle.Setters.Add(new Setter(Visual.OpacityProperty, 0.66));
        textStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.Normal));
        // Each TextBlock gets the IsHighlighted class when the converter reports Value as
        // highlighted. The nested style below then raises opacity to 1 and weight to SemiBold.
        textStyle.Setters.Add(new Setter(
            StyledElementExtensions.GetClassProperty("IsHighlighted"),
            new Binding("Value") { Converter = BrushFromValueConverter.IsHighlighted }));

        var highlightedStyle = new Style(x => x.Nesting().Class("IsHighlighted"));
        highlightedStyle.Setters.Add(new Setter(Visual.OpacityProperty, 1d));
        highlightedStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold));
        textStyle.Children.Add(highlightedStyle);

        dockPanel.Styles.Add(textStyle);

        var addressText = new TextBlock();
        dockPanel.Children.Add(addressText);
        // Right-aligns the address in three characters, so an address of 7 shows as "  7:".
        addressText.Bind(TextBlock.TextProperty, new Binding("Address") { StringFormat = "{0,3}:" });
        addressText.Classes.Add("Digits");
        addressText.FontSize = 10;
        DockPanel.SetDock(addressText, Dock.Left);

        var valueText = new TextBlock();
        dockPanel.Children.Add(valueText);
        // Pads to at least three digits, so an integer value of 7 shows as "007" and 1234 stays
        // "1234".
        valueText.Bind(TextBlock.TextProperty, new Binding("Value") { StringFormat = "{0:000}" });
        valueText.Classes.Add("Digits");
        valueText.Classes.Add("Caption");
        // As the last child, the value takes the space the address leaves. Right alignment keeps
        // its text against the right edge.
        DockPanel.SetDock(valueText, Dock.Right);
        valueText.HorizontalAlignment = HorizontalAlignment.Right;

        return border;
    }
}
