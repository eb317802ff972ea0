/*
 * Builds an Expander control theme in code. Create sets stretch alignment and the card's brushes
 * and border, then installs a template factory. BuildTemplate makes a fresh control tree for each
 * expander, in which the arrow, the divider and the content's visibility all follow
 * Expander.IsExpanded. Only the arrow writes IsExpanded back.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;

namespace Talneto.ControlX.UIClient.Views.Themes;

/// <summary>
/// The "MyMaterialExpander" look of the Actions section's groups: a card whose header row holds the
/// header content and, on the right, the arrow toggle (App's expander toggle theme); only the arrow
/// opens and closes it, so clicks and keys in the header's own controls don't.
/// </summary>
public static class MyMaterialExpanderTheme
{
    /// <summary>
    /// toggleTheme may be null, in which case the arrow keeps the ToggleButton's default theme. The
    /// brushes are dynamic resources, so they follow a theme switch at run time.
    /// </summary>
    public static ControlTheme Create(ControlTheme? toggleTheme) => new(typeof(Expander))
    {
        Setters =
        {
            new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
            new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch),
            new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("MaterialCardBackgroundBrush")),
            new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("MaterialDividerBrush")),
            new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
            new Setter(TemplatedControl.TemplateProperty,
                new FuncControlTemplate<Expander>((_, scope) => BuildTemplate(toggleTheme, scope))),
        },
    };

    /// <summary>
    /// Runs once for each Expander that applies the theme, so no control is shared between
    /// instances. scope is that expander's template name scope.
    /// </summary>
    private static Control BuildTemplate(ControlTheme? toggleTheme, INameScope scope)
    {
        var header = new ContentPresenter { Name = "PART_HeaderPresenter", VerticalAlignment = VerticalAlignment.Center };
        header[!ContentPresenter.ContentProperty] = new TemplateBinding(HeaderedContentControl.HeaderProperty);
        header[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(HeaderedContentControl.HeaderTemplateProperty);
        header[!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty);
        // Registering under the PART_ names lets the Expander and styles find these parts by name.
        scope.Register(header.Name, header);

        // The fixed 40 px width in the Auto column leaves the header presenter all the remaining
        // width of the "*,Auto" grid.
        var toggle = new ToggleButton { Name = "PART_ToggleButton", Theme = toggleTheme, Width = 40, VerticalAlignment = VerticalAlignment.Center };
        // The double-bang indexer with TwoWay makes clicking the arrow set IsExpanded. Setting
        // IsExpanded elsewhere also flips the arrow.
        toggle[!!ToggleButton.IsCheckedProperty] = new TemplateBinding(Expander.IsExpandedProperty) { Mode = BindingMode.TwoWay };
        toggle[!TemplatedControl.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty);
        Grid.SetColumn(toggle, 1);
        scope.Register(toggle.Name, toggle);

        var headerRow = new Border
        {
            Child = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto"), Children = { header, toggle } },
        };
        headerRow[!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
        // Docked to the top, so the content presenter added after it fills the rest of the
        // DockPanel.
        DockPanel.SetDock(headerRow, Dock.Top);
        // The line under the header shows only while the content is open.
        headerRow[!Border.BorderThicknessProperty] = new TemplateBinding(Expander.IsExpandedProperty)
        {
            Converter = new Avalonia.Data.Converters.FuncValueConverter<bool, Thickness>(open => open ? new Thickness(0, 0, 0, 1) : default),
        };

        var content = new ContentPresenter { Name = "PART_ContentPresenter" };
        content[!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty);
        content[!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty);
        content[!ContentPresenter.HorizontalContentAlignmentProperty] = new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty);
        content[!ContentPresenter.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty);
        // Collapsing only hides the content presenter; its content stays in the tree.
        content[!Visual.IsVisibleProperty] = new TemplateBinding(Expander.IsExpandedProperty);
        scope.Register(content.Name, content);

        // The outer border draws the card background and frame, while the header row's own border
        // only draws the bottom divider.
        var root = new Border { Child = new DockPanel { Children = { headerRow, content } } };
        root[!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
        root[!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
        root[!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty);
        return root;
    }
}
