/*
 * Builds a ButtonSpinner control template in code rather than markup. The template is a border
 * holding a two-column grid, with a content presenter on the left and a column of increase and
 * decrease repeat buttons on the right. Each named part is registered in the supplied name scope
 * so the spinner can find it after the template is applied. CreateSpinnerArrow separately produces
 * a small chevron whose fill follows the enclosing spinner's foreground.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Data.Core;
using Avalonia.Data.Core.Plugins;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Styling;
using Material.Icons;
using Material.Styles.Assists;
using System.Reactive.Concurrency;
using Avalonia.Media.Immutable;
using Avalonia.Threading;
using ReactiveUI;
using Path = Avalonia.Controls.Shapes.Path;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
{
    /// <summary>
    /// Returns a downward-pointing chevron: its geometry spans 9 by 4.5 units with the apex at the
    /// bottom, and uniform stretch scales it into the 8 by 4 box.
    /// </summary>
    private static Control CreateSpinnerArrow()
    {
        var path = new Path
        {
            Width = 8,
            Height = 4,
            Stretch = Stretch.Uniform,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Data = Geometry.Parse("M0,0 L3,0 4.5,1.5 6,0 9,0 4.5,4.5 z")
        };
        // The fill resolves only once the path sits under a ButtonSpinner; without that ancestor,
        // the binding has no source.
        path.Bind(Shape.FillProperty, new Binding("Foreground")
        {
            RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor)
            {
                AncestorType = typeof(ButtonSpinner)
            }
        });
        return path;
    }

    private Control CreateButtonSpinnerTemplate(ButtonSpinner spinner, INameScope scope)
    {
        var border = new Border { Name = "border" };
        // ButtonSpinner looks up the PART_ names among registered parts to wire its spin logic, so
        // each name must be registered here.
        scope.Register("border", border);
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        // The spinner's Padding drives both this border's Margin and the presenter's Padding, so
        // one padding value appears both outside the border and inside the content.
        border.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        border.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(Layoutable.HorizontalAlignmentProperty));
        border.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(Layoutable.VerticalAlignmentProperty));

        // The content column takes the remaining width, and the Auto column is only as wide as the
        // buttons.
        var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("*,Auto") };
        border.Child = grid;

        var presenter = new ContentPresenter { Name = "PART_ContentPresenter" };
        scope.Register("PART_ContentPresenter", presenter);
        Grid.SetColumn(presenter, 0);
        presenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        presenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        presenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
        presenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        presenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        grid.Children.Add(presenter);

        // Two equal star rows split the height, so each button gets half.
        var buttonGrid = new Grid { RowDefinitions = new RowDefinitions("*,*") };
        Grid.SetColumn(buttonGrid, 1);
        // When the buttons are hidden, the Auto column shrinks to zero and the content fills the
        // full width.
        buttonGrid.Bind(Visual.IsVisibleProperty, new TemplateBinding(ButtonSpinner.ShowButtonSpinnerProperty));
        grid.Children.Add(buttonGrid);

        var increaseButton = CreateSpinButton("PART_IncreaseButton", scope);
        Grid.SetRow(increaseButton, 0);
        buttonGrid.Children.Add(increaseButton);

        var decreaseButton = CreateSpinButton("PART_DecreaseButton", scope);
        Grid.SetRow(decreaseButton, 1);
        buttonGrid.Children.Add(decreaseButton);

        return border;
    }

    private RepeatButton CreateSpinButton(string name, INameScope scope)
    {
        var button = new RepeatButton
        {
            Name = name,
            CornerRadius = new CornerRadius(0),
            Theme = this.FindResource("MaterialFlatRepeatButton") as ControlTheme,
            Padding = new Thickness(4, 0, 4, 0)
        };
        // Depth zero keeps the buttons flat inside the spinner.
        ShadowAssist.SetShadowDepth(button, ShadowDepth.Depth0);
        scope.Register(name, button);
        return button;
    }
}
