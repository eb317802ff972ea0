/*
 * Builds in code the Avalonia controls that show one service: a grid row with the service name, an
 * indicator icon, a level value and two buttons. Every part is bound by path to whatever data
 * context the row receives. A data template for the view model supplies a control on each use and
 * ignores the item it is given.
 */
namespace Talneto.ControlX.UIClient.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Material.Icons;
using Material.Icons.Avalonia;
using ReactiveUI.Avalonia;

public partial class MainServiceView : ReactiveUserControl<ViewModels.MainServiceViewModel>
{
    /// <summary>
    /// The icon kind is cast from a raw number rather than a named member, so it depends on how the
    /// referenced icon library numbers its enum.
    /// </summary>
    private const MaterialIconKind IndicatorIconKind = (MaterialIconKind)255;

    /// <summary>
    /// The bindings use relative paths, so the row shows nothing until its DataContext supplies
    /// Name, IsActive, Level, SetZeroCommand and SetHundredCommand.
    /// </summary>
    private static Control BuildServiceRow()
    {
        var grid = new Grid
        {
            ColumnSpacing = 5,
            Margin = new Thickness(0, 3, 0, 3),
        };
        // The star column takes all leftover width for the header, and the three auto columns size
        // to their content.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        // Shared size groups give these columns one width across every grid in the same
        // shared-size scope, so levels and buttons line up from row to row.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "level" });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "zero" });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "hundred" });

        var header = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 4,
        };
        Grid.SetColumn(header, 0);
        grid.Children.Add(header);

        var nameText = new TextBlock();
        nameText.Bind(TextBlock.TextProperty, new Binding("Name"));
        header.Children.Add(nameText);

        var indicator = new ContentControl
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            Content = new MaterialIcon { Kind = IndicatorIconKind },
        };
        // Binding to the resource observable, rather than reading the brush once, keeps the color
        // in step if the resource changes.
        indicator.Bind(TemplatedControl.ForegroundProperty, indicator.GetResourceObservable("MaterialPrimaryMidBrush"));
        // The double negation turns IsActive into a boolean, so the icon is visible only while
        // that value is true.
        indicator.Bind(Visual.IsVisibleProperty, new Binding("!!IsActive"));
        header.Children.Add(indicator);

        var levelText = new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
        };
        levelText.Bind(TextBlock.TextProperty, new Binding("Level"));
        Grid.SetColumn(levelText, 1);
        grid.Children.Add(levelText);

        var zeroButton = new Button { Content = "0" };
        zeroButton.Bind(Button.CommandProperty, new Binding("SetZeroCommand"));
        zeroButton.Classes.Add("dark");
        zeroButton.Classes.Add("wideControl");
        Grid.SetColumn(zeroButton, 2);
        grid.Children.Add(zeroButton);

        var hundredButton = new Button { Content = "100" };
        hundredButton.Bind(Button.CommandProperty, new Binding("SetHundredCommand"));
        hundredButton.Classes.Add("dark");
        hundredButton.Classes.Add("wideControl");
        Grid.SetColumn(hundredButton, 3);
        grid.Children.Add(hundredButton);

        return grid;
    }

    /// <summary>
    /// Both lambda arguments are ignored, so the control is built without looking at the item or
    /// its namescope.
    /// </summary>
    private IDataTemplate CreateServiceTemplate() =>
        new FuncDataTemplate<ViewModels.MainServiceViewModel>((_, _) => BuildServicePanel());
}
