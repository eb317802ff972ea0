/*
 * Builds in code the control trees that the view's data templates create for section entries,
 * groups and player tasks. A section entry is a grid holding an icon with a count badge on top of
 * it. Its visibility comes from a multi-value converter that gets the section item and the Text of
 * fict. A group entry is a two-column grid that shows the order number, name, an underline, a task
 * list and a separator. Each builder makes a new tree for every item, and bindings resolve against
 * the item as DataContext. Converters and the task template are looked up by resource key, so
 * those resources must be reachable from this control when the builders run.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Rendering;
using Avalonia.Threading;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Entities;
using Talneto.ControlX.UIClient.Services;
using Material.Colors;
using Material.Icons;
using Material.Icons.Avalonia;
using Material.Styles.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ReactiveUI;
using ReactiveUI.Avalonia;
using SkiaSharp;
using System;
using System.IO;
using System.Reactive;

namespace Talneto.ControlX.UIClient.Views;

public partial class MainServiceView : ReactiveUserControl<MainServiceViewModel>
{
    private Control BuildSectionContent()
    {
        var root = new Grid
        {
            Margin = new Thickness(0, 0, 0, 0)
        };
        // An empty Binding passes the whole section item as the first converter value. The direct
        // cast means a missing or differently typed resource throws while the template builds.
        root.Bind(Visual.IsVisibleProperty, new MultiBinding
        {
            Converter = (IMultiValueConverter)this.FindResource("SectionVisibilityInSimpleMode"),
            Bindings =
            {
                new Binding(),
                new Binding { Source = fict, Path = "Text" }
            }
        });

        var icon = new MaterialIcon
        {
            Width = 24,
            Height = 24,
            Margin = new Thickness(4, 4, 4, 4),
            VerticalAlignment = VerticalAlignment.Center
        };
        // With no Path, the converter receives the section item itself, so each section picks its
        // own icon kind.
        icon.Bind(MaterialIcon.KindProperty, new Binding
        {
            Converter = (IValueConverter)this.FindResource("GetIconForSection")
        });
        root.Children.Add(icon);

        // The badge sits in the same grid cell as the icon and overlaps it. The left margin pushes
        // it toward the icon's right edge, and Top alignment lifts it.
        var badge = new Grid
        {
            VerticalAlignment = VerticalAlignment.Top,
            Opacity = 0.8,
            Margin = new Thickness(22, 0, 0, 0)
        };
        // "!!NotifyCount" negates twice, turning the bound value into a boolean, so the badge shows
        // only when NotifyCount is truthy; a zero count hides it.
        badge.Bind(Visual.IsVisibleProperty, new Binding("!!NotifyCount"));
        DockPanel.SetDock(badge, Dock.Right);
        root.Children.Add(badge);

        var badgeBackground = new Ellipse
        {
            Width = 18,
            Height = 18,
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        // A resource observable lets the fill follow later changes to the brush resource, not just
        // the value at build time.
        badgeBackground.Bind(Shape.FillProperty, badgeBackground.GetResourceObservable("MaterialPrimaryDarkBrush"));
        badge.Children.Add(badgeBackground);

        var badgeText = new TextBlock
        {
            VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        badgeText.Bind(TextBlock.TextProperty, new Binding("NotifyCount"));
        badgeText.Bind(TextBlock.ForegroundProperty, badgeText.GetResourceObservable("MaterialPrimaryForegroundBrush"));
        badgeText.Classes.Add("Caption");
        badge.Children.Add(badgeText);

        return root;
    }

    private IDataTemplate CreateGroupTemplate()
    {
        // Both lambda arguments are ignored, so every group gets a new tree and its data comes
        // only from DataContext.
        return new FuncDataTemplate<GroupViewModel>((_, _) => BuildGroupContent());
    }

    private Control BuildGroupContent()
    {
        // Row 0 holds order and name, row 1 the underline, row 2 the task list, and row 3 the
        // separator.
        var root = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            RowDefinitions = new RowDefinitions("Auto,Auto,*,Auto"),
            Margin = new Thickness(0, 5, 0, 5),
            RowSpacing = 2,
            ColumnSpacing = 4
        };

        var order = new TextBlock();
        // For example, an Order of 3 is shown as "3.".
        order.Bind(TextBlock.TextProperty, new Binding("Order") { StringFormat = "{0}." });
        root.Children.Add(order);

        var name = new TextBlock();
        name.Bind(TextBlock.TextProperty, new Binding("Name"));
        Grid.SetColumn(name, 1);
        Grid.SetRow(name, 0);
        root.Children.Add(name);

        var underline = new MaterialUnderline();
        Grid.SetColumn(underline, 0);
        Grid.SetRow(underline, 1);
        Grid.SetColumnSpan(underline, 2);
        // The source is the IsEnabled of the nearest UserControl ancestor, so the underline's
        // active state follows the enclosing control, not the group item.
        underline.Bind(MaterialUnderline.IsActiveProperty, new Binding("IsEnabled")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(UserControl)
            }
        });
        root.Children.Add(underline);

        var separator = new Separator();
        Grid.SetRow(separator, 3);
        Grid.SetColumn(separator, 0);
        Grid.SetColumnSpan(separator, 2);
        root.Children.Add(separator);

        var tasks = new ItemsControl
        {
            ItemTemplate = (IDataTemplate)this.FindResource("PlayerTaskTemplateContext")
        };
        tasks.Bind(ItemsControl.ItemsSourceProperty, new Binding("PlayerTasks"));
        // The scope keeps SharedSizeGroup columns aligned across the task rows of this one group
        // only.
        Grid.SetIsSharedSizeScope(tasks, true);
        Grid.SetRow(tasks, 2);
        Grid.SetColumn(tasks, 0);
        Grid.SetColumnSpan(tasks, 2);
        root.Children.Add(tasks);

        return root;
    }

    /// <summary>
    /// Being static, this template builds every task row through BuildServiceRow without this
    /// instance's resources.
    /// </summary>
    internal static IDataTemplate CreatePlayerTaskTemplate()
    {
        return new FuncDataTemplate<PlayerTaskViewModel>((_, _) => BuildServiceRow());
    }
}
