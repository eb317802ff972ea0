/*
 * Builds Avalonia control themes in code for a ToggleButton that draws an icon inside a padded
 * border. CreateExpanderToggleButtonPartTheme makes the shared base: transparent background, a
 * 24-pixel height, a template from BuildExpanderToggleButtonPartTemplate, and a 250 ms animation
 * of the icon's RenderTransform. CreateExpanderToggleButtonTheme derives a theme from that base by
 * looking it up under the resource key "ExpanderToggleButtonPart" and adding one icon transform
 * for the unchecked state and one for the checked state. The base theme must therefore be
 * reachable under that key before any derived theme is created. Toggling IsChecked swaps the
 * transform, and the transition animates the swap.
 */
using System;
using System.Security.Cryptography;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Material.Icons;
using Material.Icons.Avalonia;
using Material.Styles;
using Material.Styles.Assists;
using Talneto.ControlX.UIClient.Views;
using ReactiveUI;
using Path = Avalonia.Controls.Shapes.Path;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
{
    private static ControlTheme CreateExpanderToggleButtonPartTheme()
    {
        // The same brush instance feeds both the Background setter and the unchecked-background
        // setter, so the checked and unchecked states both stay see-through.
        var transparentBrush = new ImmutableSolidColorBrush(0x00FFFFFFu);

        var theme = new ControlTheme(typeof(ToggleButton));
        theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, transparentBrush));
        theme.Setters.Add(new Setter(Visual.ClipToBoundsProperty, false));
        theme.Setters.Add(new Setter(Layoutable.HeightProperty, 24d));
        theme.Setters.Add(new Setter(ToggleButtonAssist.UncheckedBackgroundProperty, transparentBrush));
        theme.Setters.Add(new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
        theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
        // FuncControlTemplate calls the builder once per templated ToggleButton, so each button
        // gets its own visual tree and name scope.
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<ToggleButton>(BuildExpanderToggleButtonPartTemplate)));

        // Matches the template's Path unless the button has the no-transitions class. With that
        // class, the icon jumps straight to its new transform instead of animating.
        var transitionsStyle = new Style(x => x.Nesting().Not(y => y.Class("no-transitions")).Template().OfType<Path>());
        transitionsStyle.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
        {
            new TransformOperationsTransition
            {
                // Only RenderTransform is animated, because that is the property the derived
                // themes switch between their collapsed and expanded values.
                Property = Visual.RenderTransformProperty,
                Duration = TimeSpan.FromMilliseconds(250),
                Easing = new CubicEaseOut()
            }
        }));
        theme.Children.Add(transitionsStyle);

        var rootBorderStyle = new Style(x => x.Nesting().Template().OfType<Border>().Name("PART_RootBorder"));
        // Padding is applied through a style rather than as a local value in the template, so the
        // template itself fixes no padding.
        rootBorderStyle.Setters.Add(new Setter(Decorator.PaddingProperty, new Thickness(12, 8, 12, 8)));
        theme.Children.Add(rootBorderStyle);

        var contentPresenterStyle = new Style(x => x.Nesting().Template().OfType<ContentPresenter>().Name("PART_ContentPresenter"));
        contentPresenterStyle.Setters.Add(new Setter(TextBlock.FontSizeProperty, 16d));
        contentPresenterStyle.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeight.Normal));
        contentPresenterStyle.Setters.Add(new Setter(TextBlock.FontStyleProperty, FontStyle.Normal));
        theme.Children.Add(contentPresenterStyle);

        return theme;
    }

    /// <summary>
    /// Produces Border &gt; Grid &gt; Border &gt; Path. Registering each named part in the scope
    /// lets named-part selectors such as PART_RootBorder and PART_ExpandIcon find these elements.
    /// </summary>
    private static Control BuildExpanderToggleButtonPartTemplate(ToggleButton owner, INameScope scope)
    {
        var expandIcon = new Path
        {
            Name = "PART_ExpandIcon",
            Width = 24,
            Height = 24,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Data = Geometry.Parse("M8.59,16.58L13.17,12L8.59,7.41L10,6L16,12L10,18L8.59,16.58Z")
        };
        // The icon's fill follows the button's Foreground, so recolouring the button recolours the
        // icon.
        expandIcon.Bind(Path.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
        scope.Register("PART_ExpandIcon", expandIcon);

        var iconHost = new Border
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Child = expandIcon
        };
        // Column 1 is Auto-sized, so the 24-pixel icon keeps its width while the empty star column
        // takes the rest, pushing the icon to the right edge.
        Grid.SetColumn(iconHost, 1);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto")
        };
        grid.Children.Add(iconHost);

        var rootBorder = new Border
        {
            Name = "PART_RootBorder",
            Child = grid
        };
        // These template bindings forward the button's own brush, thickness and radius. That way,
        // theme setters such as the transparent background show on the root border.
        rootBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        rootBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        rootBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        rootBorder.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty));
        scope.Register("PART_RootBorder", rootBorder);

        return rootBorder;
    }

    /// <summary>
    /// This is an instance method because FindResource searches the application's resources. If the
    /// key is missing or holds something other than a ControlTheme, BasedOn is null and the derived
    /// theme gets no template. Both strings are parsed once here; for example, passing
    /// "rotate(90deg)" as expandedTransform turns the icon a quarter turn when checked.
    /// </summary>
    private ControlTheme CreateExpanderToggleButtonTheme(string collapsedTransform, string expandedTransform)
    {
        var theme = new ControlTheme(typeof(ToggleButton))
        {
            BasedOn = this.FindResource("ExpanderToggleButtonPart") as ControlTheme
        };

        var collapsedStyle = new Style(x => x.Nesting().Template().OfType<Path>().Name("PART_ExpandIcon"));
        collapsedStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(collapsedTransform)));
        theme.Children.Add(collapsedStyle);

        // This style is added after the collapsed one, so while IsChecked is true its transform
        // takes precedence. False or null leaves the collapsed transform in place.
        var expandedStyle = new Style(x => x.Nesting().PropertyEquals(ToggleButton.IsCheckedProperty, true).Template().OfType<Path>().Name("PART_ExpandIcon"));
        expandedStyle.Setters.Add(new Setter(Visual.RenderTransformProperty, TransformOperations.Parse(expandedTransform)));
        theme.Children.Add(expandedStyle);

        return theme;
    }
}
