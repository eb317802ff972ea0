/*
 * Builds the Material-styled menu visuals in code. Factory methods return a header text, a divider
 * and control themes for MenuItem, and the menu-bar theme plugs in a template factory that
 * assembles each item's visual tree. Themes that look up resources on App do it when called, so
 * those keys must already be loaded. A missing key makes the `as` cast yield null, and the theme
 * then has no base. Template parts are registered under PART_ names so that MenuItem and the
 * theme's nested styles can find them.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Styling;
using Talneto.ControlX.UIClient.Service;
using Material.Ripple;
using Material.Styles.Controls;
using System.Globalization;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
{
    #region Menu styles.
    // 菜单项的文本。
    private AccessText CreateMenuItemAccessText()
    {
        var text = new AccessText { Name = "PART_MenuItemText" };
        // A Binding with no path binds Text to the DataContext itself, so the item's data is shown
        // as the header.
        text.Bind(TextBlock.TextProperty, new Binding());
        // If the resource is absent or isn't a ControlTheme, `as` gives null and the text keeps
        // its default theme.
        text.Theme = this.FindResource("MaterialMenuItemStringAccessText") as ControlTheme;
        return text;
    }

    // 菜单分隔线。
    private static Separator CreateMenuSeparator()
    {
        var separator = new Separator
        {
            Margin = new Thickness(0, 8, 0, 8),
            Height = 1
        };
        // The resource observable re-resolves the brush when resources change, such as on a theme
        // switch, instead of reading it once.
        separator.Bind(TemplatedControl.ForegroundProperty, separator.GetResourceObservable("MaterialDividerBrush"));
        return separator;
    }

    private ControlTheme CreateMenuItemTheme()
    {
        // Adds no setters of its own and only inherits from MaterialMenuItem.
        return new ControlTheme(typeof(MenuItem))
        {
            BasedOn = this.FindResource("MaterialMenuItem") as ControlTheme
        };
    }

    // 窄边距的菜单项。
    private ControlTheme CreateNarrowMenuItemTheme()
    {
        return new ControlTheme(typeof(MenuItem))
        {
            BasedOn = this.FindResource("MaterialMenuItem") as ControlTheme,
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new DynamicResourceExtension("HorizontalMenuFlyoutItemThemePaddingNarrow")),
                new Setter(Layoutable.MarginProperty, new DynamicResourceExtension("HorizontalMenuFlyoutItemMargin"))
            }
        };
    }

    // 顶层菜单栏中的菜单项。
    private static ControlTheme CreateMenuBarItemTheme()
    {
        return new ControlTheme(typeof(MenuItem))
        {
            Setters =
            {
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(16, 0, 16, 0)),
                new Setter(TemplatedControl.ForegroundProperty, new Binding("Foreground")
                {
                    RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Menu) }
                }),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<MenuItem>(CreateMenuBarItemTemplate))
            },
            Children =
            {
                new Style(x => x.Nesting().Template().OfType<Border>().Name("PART_MenuItemHighlighter"))
                {
                    // The highlighter is hidden by default and appears only through the
                    // selected-state style below.
                    Setters = { new Setter(Visual.OpacityProperty, 0d) }
                },
                new Style(x => x.Nesting().Not(y => y.Class("Menu")).Not(y => y.Class(":disabled")).Class(":selected")
                    .Template().OfType<Border>().Name("PART_MenuItemHighlighter"))
                {
                    // A selected item gets a faint 0.13 highlight, but only if it is not disabled
                    // and lacks the Menu class.
                    Setters = { new Setter(Visual.OpacityProperty, 0.13) }
                }
            }
        };
    }

    private static Control CreateMenuBarItemTemplate(MenuItem menuItem, INameScope scope)
    {
        // The outermost element; it is returned as the template root.
        var rootBorder = new Border { Name = "PART_RootBorder" };
        scope.Register("PART_RootBorder", rootBorder);
        rootBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));

        var rootPanel = new Panel();
        rootBorder.Child = rootPanel;

        var highlighter = new Border
        {
            Name = "PART_MenuItemHighlighter",
            CornerRadius = new CornerRadius(0)
        };
        // Registering the name lets the selector Name("PART_MenuItemHighlighter") in the theme's
        // styles match this border.
        scope.Register("PART_MenuItemHighlighter", highlighter);
        highlighter.Bind(Border.BackgroundProperty, highlighter.GetResourceObservable("MaterialBodyBrush"));
        rootPanel.Children.Add(highlighter);

        // The ripple wraps the header and popup as its content, so clicks on the header area
        // trigger the ripple.
        var ripple = new RippleEffect { Name = "PART_Ripple" };
        scope.Register("PART_Ripple", ripple);
        ripple.Bind(RippleEffect.RippleFillProperty, ripple.GetResourceObservable("MaterialFlatButtonRippleBrush"));
        rootPanel.Children.Add(ripple);

        var contentPanel = new Panel();
        ripple.Content = contentPanel;

        var headerPresenter = new ContentPresenter
        {
            Name = "PART_HeaderPresenter",
            VerticalAlignment = VerticalAlignment.Center
        };
        scope.Register("PART_HeaderPresenter", headerPresenter);
        headerPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(HeaderedSelectingItemsControl.HeaderProperty));
        headerPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        // String headers are shown as AccessText, so an underscore in the text marks an access
        // key.
        headerPresenter.DataTemplates.Add(new FuncDataTemplate<string>((_, _) =>
        {
            var text = new AccessText();
            text.Bind(TextBlock.TextProperty, new Binding());
            return text;
        }));
        contentPanel.Children.Add(headerPresenter);

        var popup = new Popup
        {
            Name = "PART_Popup",
            Placement = PlacementMode.Bottom,
            IsLightDismissEnabled = true,
            WindowManagerAddShadowHint = false
        };
        scope.Register("PART_Popup", popup);
        // TwoWay keeps both sides in step: opening the submenu opens the popup, and a light
        // dismiss writes false back to IsSubMenuOpen.
        popup.Bind(Popup.IsOpenProperty, new TemplateBinding(MenuItem.IsSubMenuOpenProperty) { Mode = BindingMode.TwoWay });
        contentPanel.Children.Add(popup);

        var card = new Card
        {
            Padding = new Thickness(0),
            CornerRadius = new CornerRadius(2)
        };
        popup.Child = card;

        var mainBorder = new Border
        {
            Name = "PART_MainBorder",
            BorderThickness = new Thickness(1)
        };
        scope.Register("PART_MainBorder", mainBorder);
        // Read once when the template is built, so unlike the observable bindings above it won't
        // follow later resource changes.
        mainBorder.BorderBrush = mainBorder.FindResource("MaterialDividerBrush") as Avalonia.Media.IBrush;
        card.Content = mainBorder;

        var scrollViewer = new ScrollViewer();
        mainBorder.Child = scrollViewer;

        // Sits inside a ScrollViewer so that a tall submenu scrolls within the popup.
        var itemsPresenter = new ItemsPresenter
        {
            Name = "PART_ItemsPresenter",
            Margin = new Thickness(0, 8, 0, 8)
        };
        scope.Register("PART_ItemsPresenter", itemsPresenter);
        // The item's ItemsPanel decides how the submenu's children are laid out.
        itemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
        scrollViewer.Content = itemsPresenter;

        return rootBorder;
    }
    #endregion
}
