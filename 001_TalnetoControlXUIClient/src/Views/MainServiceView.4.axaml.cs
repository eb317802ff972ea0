/*
 * Builds the main view's service panel in code. The panel is a docked layout: a logo and a busy
 * underline sit at the top, a section list fills the middle, and a bottom area holds state rows
 * for multiplayer and scheduler. Most bindings resolve against the inherited data context. The
 * exception is the mode switch, which reads IsSimpleMode from the shared
 * LayoutManagerCoreViewModel instance. Two grids are built, and that flag makes exactly one of
 * them visible: the simple grid shows read-only indicators, while the full grid shows switches
 * that run view-model commands.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Styling;
using Talneto.ControlX.Common;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.LocalizationService.Core.Localization;
using Material.Styles.Controls;
using System;

namespace Talneto.ControlX.UIClient.Views;
public partial class MainServiceView : ReactiveUI.Avalonia.ReactiveUserControl<MainServiceViewModel>
{
    private Control BuildServicePanel()
    {
        var root = new DockPanel();
        // While IsConnected is false, disabling the root also disables every descendant, so
        // neither the switches nor the section list react to input.
        root.Bind(InputElement.IsEnabledProperty, new Binding("IsConnected"));

        var togglePanel = new StackPanel
        {
            VerticalAlignment = VerticalAlignment.Bottom,
            Margin = new Thickness(5)
        };
        // Dock order matters here. The bottom panel is added first and the top items next, so the
        // list, added last, takes the remaining space as the panel's last child.
        root.Children.Add(togglePanel);
        DockPanel.SetDock(togglePanel, Dock.Bottom);
        // These styles live on this panel, so they affect only its descendants: every child of a
        // nested StackPanel or Grid gets a 5-pixel margin.
        togglePanel.Styles.Add(new Style(x => x.OfType<StackPanel>().Child().Is<Control>())
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(5)) }
        });
        togglePanel.Styles.Add(new Style(x => x.OfType<Grid>().Child().Is<Control>())
        {
            Setters = { new Setter(Layoutable.MarginProperty, new Thickness(5)) }
        });
        // Every TextBlock under this panel gets the Subtitle2 class through a style setter, so the
        // state labels need not add it themselves.
        togglePanel.Styles.Add(new Style(x => x.OfType<TextBlock>())
        {
            Setters = { new Setter(StyledElementExtensions.GetClassProperty("Subtitle2"), true) }
        });

        var panelUnderline = new MaterialUnderline();
        panelUnderline.Bind(MaterialUnderline.IsActiveProperty, new Binding("IsBusy"));
        togglePanel.Children.Add(panelUnderline);

        var simpleGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            HorizontalAlignment = HorizontalAlignment.Center,
            RowSpacing = 5
        };
        togglePanel.Children.Add(simpleGrid);
        // The value is a Binding, so SetMarkupValue binds rather than sets. This grid shows when
        // IsSimpleMode is true, and the full grid below uses the negated value. For example,
        // IsSimpleMode false hides this grid and shows the switches.
        SetMarkupValue(simpleGrid, Visual.IsVisibleProperty, new Binding("IsSimpleMode") { Source = LayoutManagerCoreViewModel.Instance });
        // Labels go in column 0 and indicators in column 1; row 0 is multiplayer and row 1 is
        // scheduler.
        simpleGrid.Children.Add(CreateStateLabel("Multiplayer", "IsMultiplayerEnabled", 0));
        simpleGrid.Children.Add(CreateStateLabel("Scheduler", "IsSchedulerEnabled", 1));
        simpleGrid.Children.Add(CreateStateIndicator("IsMultiplayerEnabled", 0));
        simpleGrid.Children.Add(CreateStateIndicator("IsSchedulerEnabled", 1));

        var fullGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto"),
            RowDefinitions = new RowDefinitions("Auto,Auto"),
            HorizontalAlignment = HorizontalAlignment.Center
        };
        togglePanel.Children.Add(fullGrid);
        SetMarkupValue(fullGrid, Visual.IsVisibleProperty, new Binding("IsSimpleMode") { Source = LayoutManagerCoreViewModel.Instance, Converter = BoolConverters.Not });
        fullGrid.Children.Add(CreateStateLabel("Multiplayer", "IsMultiplayerEnabled", 0));
        fullGrid.Children.Add(CreateStateLabel("Scheduler", "IsSchedulerEnabled", 1));
        // Each switch takes column 1 of its row, the same cell the indicator uses in the other
        // grid.
        fullGrid.Children.Add(CreateStateToggle("IsMultiplayerEnabled", "ToggleMultiplayerCommand", 0));
        fullGrid.Children.Add(CreateStateToggle("IsSchedulerEnabled", "ToggleSchedulerCommand", 1));

        // The bitmap is decoded when it is made, so the asset stream is closed right after.
        using var logoStream = AssetLoader.Open(new Uri("avares://ControlX.UIClient/Assets/logo.png"));
        var logo = new Image
        {
            Source = new Bitmap(logoStream),
            MaxHeight = 24,
            StretchDirection = StretchDirection.DownOnly,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(10)
        };
        root.Children.Add(logo);
        DockPanel.SetDock(logo, Dock.Top);

        var headerUnderline = new MaterialUnderline
        {
            Margin = new Thickness(10, 2, 10, 2)
        };
        root.Children.Add(headerUnderline);
        headerUnderline.Bind(MaterialUnderline.IsActiveProperty, new Binding("IsBusy"));
        headerUnderline.Classes.Add("dark");
        DockPanel.SetDock(headerUnderline, Dock.Top);

        var sectionList = new ListBox
        {
            Padding = new Thickness(2, 0, 16, 0),
            Margin = new Thickness(2, 10, 2, 10)
        };
        root.Children.Add(sectionList);
        sectionList.Bind(ItemsControl.ItemsSourceProperty, new Binding("Sections"));
        sectionList.Bind(ListBox.SelectedItemProperty, new Binding("SelectedSection"));
        // The "as" cast leaves ItemTemplate null if the resource is missing or is not a data
        // template.
        sectionList.ItemTemplate = this.FindResource("ServiceSectionItemTemplate") as IDataTemplate;

        return root;
    }

    /// <summary>
    /// Builds the column-0 label for one state row. The "on" and "off" classes are bound to the
    /// property and to its negation, so exactly one applies at a time.
    /// </summary>
    private static TextBlock CreateStateLabel(string textKey, string stateProperty, int row)
    {
        var label = new TextBlock();
        // The localization binding is built without any service from the provider.
        SetMarkupValue(label, TextBlock.TextProperty, new LocalizeExtension(textKey).ProvideValue(null!));
        Grid.SetRow(label, row);
        Grid.SetColumn(label, 0);
        label.Classes.Add("right");
        label.BindClass("on", new Binding(stateProperty), null);
        label.BindClass("off", new Binding("!" + stateProperty), null);
        return label;
    }

    /// <summary>
    /// Builds the column-1 indicator for one row. It carries two class pairs, on/off and cOn/cOff,
    /// each pair following the same property and its negation.
    /// </summary>
    private static TextBlock CreateStateIndicator(string stateProperty, int row)
    {
        var indicator = new TextBlock();
        indicator.Classes.Add("left");
        indicator.BindClass("on", new Binding(stateProperty), null);
        Grid.SetRow(indicator, row);
        Grid.SetColumn(indicator, 1);
        indicator.VerticalAlignment = VerticalAlignment.Center;
        indicator.BindClass("off", new Binding("!" + stateProperty), null);
        indicator.BindClass("cOn", new Binding(stateProperty), null);
        indicator.BindClass("cOff", new Binding("!" + stateProperty), null);
        return indicator;
    }

    /// <summary>
    /// Builds a switch that shows the state through IsChecked and runs the named command. The
    /// switch passes its own IsChecked value as the command parameter.
    /// </summary>
    private static ToggleSwitch CreateStateToggle(string stateProperty, string commandProperty, int row)
    {
        var toggle = new ToggleSwitch();
        Grid.SetRow(toggle, row);
        Grid.SetColumn(toggle, 1);
        toggle.Bind(ToggleSwitch.IsCheckedProperty, new Binding(stateProperty));
        toggle.Bind(Button.CommandProperty, new Binding(commandProperty));
        toggle.Bind(Button.CommandParameterProperty, new Binding("IsChecked") { RelativeSource = new RelativeSource(RelativeSourceMode.Self) });
        return toggle;
    }

    /// <summary>
    /// Markup extensions may yield either a binding or a plain value, and this helper accepts both.
    /// A BindingBase is attached with Bind; any other value is written once with SetValue.
    /// </summary>
    private static void SetMarkupValue(AvaloniaObject target, AvaloniaProperty property, object value)
    {
        if (value is BindingBase binding)
            target.Bind(property, binding);
        else
            target.SetValue(property, value);
    }
}
