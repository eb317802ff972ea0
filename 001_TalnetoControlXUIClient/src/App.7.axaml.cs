/*
 * Builds Avalonia control themes in code for App: a Material-styled Menu theme, a Menu theme
 * derived from a resource keyed MaterialMenu, and a SnackbarHost theme whose item template creates
 * one card per snackbar model. Each theme looks up brushes, item themes or base themes with
 * FindResource at the moment its method runs, so those resources must be reachable from the
 * application by then. Where an `as` cast follows a lookup, a result of any other type becomes
 * null.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Data.Core.Plugins;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;

using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Converters;

using Material.Styles.Controls;
using Material.Styles.Models;

using Microsoft.Extensions.DependencyInjection;

using Splat;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
{
    /// <summary>
    /// Material menu theme with a transparent background and a scrollable items presenter.
    /// </summary>
    internal ControlTheme CreateMaterialMenuTheme()
    {
        // The template wraps the items presenter in a Border whose background, border brush,
        // thickness and padding follow the Menu's own values through template bindings, with a
        // ScrollViewer in between so a long menu scrolls rather than overflowing. The presenter is
        // named PART_ItemsPresenter and registered in the template's name scope so the Menu can
        // find it, and Continue tab navigation lets Tab move through the items and then on past
        // the menu.
        return new ControlTheme(typeof(Menu))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(ItemsControl.ItemContainerThemeProperty, this.FindResource("MaterialTopLevelMenuItem")),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<Menu>((menu, scope) => new Border
                {
                    [!Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty),
                    [!Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty),
                    [!Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty),
                    [!Decorator.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty),
                    Child = new ScrollViewer
                    {
                        Content = new ItemsPresenter
                        {
                            Name = "PART_ItemsPresenter",
                            [!ItemsPresenter.ItemsPanelProperty] = new TemplateBinding(ItemsControl.ItemsPanelProperty),
                            [KeyboardNavigation.TabNavigationProperty] = KeyboardNavigationMode.Continue
                        }.RegisterInNameScope(scope)
                    }
                }))
            }
        };
    }

    /// <summary>
    /// Default menu theme based on the Material menu theme.
    /// </summary>
    internal ControlTheme CreateMenuTheme()
    {
        // Depends on a ControlTheme stored under the key MaterialMenu; if the lookup yields
        // nothing of that type, BasedOn is null and the returned theme adds no setters of its own.
        return new ControlTheme(typeof(Menu))
        {
            BasedOn = this.FindResource("MaterialMenu") as ControlTheme
        };
    }

    /// <summary>
    /// Snackbar host theme that stacks the snackbar cards above the hosted content.
    /// </summary>
    internal ControlTheme CreateSnackbarHostTheme()
    {
        // The Panel layers its two children in the same space, hosted content first and the
        // snackbar list after it, so the cards are drawn on top. The list's items come from the
        // SnackbarModels property of the nearest SnackbarHost ancestor and are laid out by a
        // ReversibleStackPanel, placed by the host's snackbar alignment properties.
        return new ControlTheme(typeof(SnackbarHost))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<SnackbarHost>((host, scope) => new Panel
                {
                    Children =
                    {
                        new ContentPresenter
                        {
                            // Shows whatever the SnackbarHost wraps, with its own content
                            // template, underneath the snackbar list.
                            [!ContentPresenter.ContentProperty] = new TemplateBinding(ContentControl.ContentProperty),
                            [!ContentPresenter.ContentTemplateProperty] = new TemplateBinding(ContentControl.ContentTemplateProperty)
                        },
                        new ItemsControl
                        {
                            Name = "PART_SnackbarHostItemsContainer",
                            [!Layoutable.HorizontalAlignmentProperty] = new TemplateBinding(SnackbarHost.SnackbarHorizontalAlignmentProperty),
                            [!Layoutable.VerticalAlignmentProperty] = new TemplateBinding(SnackbarHost.SnackbarVerticalAlignmentProperty),
                            [!ItemsControl.ItemsSourceProperty] = new Binding("SnackbarModels")
                            {
                                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
                                {
                                    AncestorType = typeof(SnackbarHost)
                                }
                            },
                            ItemsPanel = new FuncTemplate<Panel?>(() => new ReversibleStackPanel()),
                            ItemTemplate = new FuncDataTemplate<SnackbarModel>((_, _) => CreateSnackbarCard())
                        }.RegisterInNameScope(scope)
                    }
                }))
            }
        };
    }

    /// <summary>
    /// Called by the item template once per SnackbarModel, so its Content, ButtonContent and
    /// ButtonCommand bindings resolve against that model. Columns 16,*,8,Auto,8 give a 16 px left
    /// gap, a message column taking the leftover width, an 8 px gap, a button as wide as its
    /// content and an 8 px right edge; rows 6,Auto,6 pad the single content row.
    /// </summary>
    private Control CreateSnackbarCard()
    {
        // The card is at least 344 px wide, keeps an 8 px margin from its neighbours and takes its
        // background from the MaterialSnackbarBackgroundBrush resource.
        return new Card
        {
            Padding = new Thickness(0),
            Margin = new Thickness(8),
            MinWidth = 344,
            Background = this.FindResource("MaterialSnackbarBackgroundBrush") as IBrush,
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("16,*,8,Auto,8"),
                RowDefinitions = new RowDefinitions("6,Auto,6"),
                Margin = new Thickness(0, 8),
                Children =
                {
                    new ContentPresenter
                    {
                        // The message sits in column 1, row 1; the converter wraps each bound
                        // Content value in a new ContentPresenter, and the local data template
                        // shows string content as a TextBlock. The button beside it is visible
                        // only while ButtonCommand is not null.
                        [Grid.ColumnProperty] = 1,
                        [Grid.RowProperty] = 1,
                        [!ContentPresenter.ContentProperty] = new Binding("Content")
                        {
                            Converter = WrapContentIntoContentPresenterConverter.Instance
                        },
                        DataTemplates =
                        {
                            new FuncDataTemplate<string>((text, _) => new TextBlock { Text = text })
                        }
                    },
                    new Button
                    {
                        [Grid.ColumnProperty] = 3,
                        [Grid.RowProperty] = 1,
                        Theme = this.FindResource("MaterialFlatButton") as ControlTheme,
                        [!ContentControl.ContentProperty] = new Binding("ButtonContent"),
                        [!Button.CommandProperty] = new Binding("ButtonCommand"),
                        [!Visual.IsVisibleProperty] = new Binding("ButtonCommand")
                        {
                            Converter = ObjectConverters.IsNotNull
                        }
                    }
                }
            }
        };
    }
}
