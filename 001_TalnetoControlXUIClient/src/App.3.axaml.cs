/*
 * Builds Avalonia control themes and templates in code for ButtonSpinner and DataValidationErrors
 * as part of App. A spinner's content is a bordered two-column grid: stacked increase and decrease
 * repeat buttons on the left, the spinner's content on the right, with template bindings
 * forwarding the spinner's own properties. The validation theme's template stacks an error
 * presenter and the wrapped content in one grid cell, and the error presenter is visible only
 * while there are errors. Several methods look up themes and templates by resource key, so those
 * keys must resolve when the methods run.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Styling;

using Material.Styles.Assists;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
{
    /// <summary>
    /// Template factory for ButtonSpinner. The PART_ names are registered in the scope so the
    /// spinner and content control can find their parts after the template is applied.
    /// </summary>
    private Control CreateButtonSpinnerContent(ButtonSpinner spinner, INameScope scope)
    {
        var border = new Border { Name = "border" }.RegisterInNameScope(scope);
        border.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
        border.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
        border.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
        // The spinner's Padding becomes the border's Margin, placing that space outside the
        // border.
        border.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        border.Bind(Layoutable.HorizontalAlignmentProperty, new TemplateBinding(Layoutable.HorizontalAlignmentProperty));
        border.Bind(Layoutable.VerticalAlignmentProperty, new TemplateBinding(Layoutable.VerticalAlignmentProperty));

        // Column 0 sizes to the buttons and column 1 takes the remaining width for the content.
        var layoutGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,*") };
        border.Child = layoutGrid;

        var buttonsGrid = new Grid { RowDefinitions = new RowDefinitions("*,*") };
        Grid.SetColumn(buttonsGrid, 0);
        // When ShowButtonSpinner is false, the hidden button grid leaves the Auto column at zero
        // width, so the content fills the border.
        buttonsGrid.Bind(Visual.IsVisibleProperty, new TemplateBinding(ButtonSpinner.ShowButtonSpinnerProperty));
        layoutGrid.Children.Add(buttonsGrid);

        // Rows "*,*" split the height evenly: increase on top (row 0), decrease below (row 1).
        buttonsGrid.Children.Add(CreateSpinnerButton("PART_IncreaseButton", 0, scope));
        buttonsGrid.Children.Add(CreateSpinnerButton("PART_DecreaseButton", 1, scope));

        var contentPresenter = new ContentPresenter { Name = "PART_ContentPresenter" }.RegisterInNameScope(scope);
        Grid.SetColumn(contentPresenter, 1);
        contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        contentPresenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
        contentPresenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        contentPresenter.Bind(ContentPresenter.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        layoutGrid.Children.Add(contentPresenter);

        return border;
    }

    private RepeatButton CreateSpinnerButton(string name, int row, INameScope scope)
    {
        // Square corners keep the two stacked buttons flush inside the border.
        var button = new RepeatButton
        {
            Name = name,
            CornerRadius = new CornerRadius(0),
            Theme = (ControlTheme?)this.FindResource("MaterialFlatRepeatButton"),
        }.RegisterInNameScope(scope);
        // Removes the Material shadow from the flat buttons.
        ShadowAssist.SetShadowDepth(button, ShadowDepth.Depth0);
        Grid.SetRow(button, row);
        return button;
    }

    /// <summary>
    /// Adds no setters of its own and inherits everything from the MaterialButtonSpinner resource.
    /// </summary>
    private ControlTheme CreateButtonSpinnerTheme()
    {
        return new ControlTheme(typeof(ButtonSpinner))
        {
            BasedOn = (ControlTheme?)this.FindResource("MaterialButtonSpinner"),
        };
    }

    /// <summary>
    /// Pairs the error template resource with the control template built in code below.
    /// </summary>
    private ControlTheme CreateMaterialDataValidationErrorsTheme()
    {
        return new ControlTheme(typeof(DataValidationErrors))
        {
            Setters =
            {
                new Setter(DataValidationErrors.ErrorTemplateProperty, this.FindResource("MyDataValidationErrorTemplate")),
                new Setter(TemplatedControl.TemplateProperty, new FuncControlTemplate<DataValidationErrors>(CreateDataValidationErrorsContent)),
            },
        };
    }

    private Control CreateDataValidationErrorsContent(DataValidationErrors validationErrors, INameScope scope)
    {
        var rootPanel = new Grid { Name = "PART_RootPanel" }.RegisterInNameScope(scope);

        var errorPresenter = new ContentControl { Name = "PART_ErrorPresenter" }.RegisterInNameScope(scope);
        // The presenter's DataContext is the owning control, so the compiled bindings below read
        // the Errors and HasErrors attached properties from that owner.
        errorPresenter.Bind(StyledElement.DataContextProperty, new TemplateBinding(DataValidationErrors.OwnerProperty));

        var errorsPath = new CompiledBindingPathBuilder()
            .Property(DataValidationErrors.ErrorsProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
            .Build();
        // The error list is the content, rendered through the ErrorTemplate bound on the next
        // line.
        errorPresenter.Bind(ContentControl.ContentProperty, new CompiledBinding(errorsPath));
        errorPresenter.Bind(ContentControl.ContentTemplateProperty, new TemplateBinding(DataValidationErrors.ErrorTemplateProperty));

        var hasErrorsPath = new CompiledBindingPathBuilder()
            .Property(DataValidationErrors.HasErrorsProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
            .Build();
        // The presenter shows only while the owner has errors.
        errorPresenter.Bind(Visual.IsVisibleProperty, new CompiledBinding(hasErrorsPath));
        // Both children share the grid's single cell and overlap, and the content presenter is
        // added later, so it draws on top.
        rootPanel.Children.Add(errorPresenter);

        var contentPresenter = new ContentPresenter { Name = "PART_ContentPresenter" }.RegisterInNameScope(scope);
        contentPresenter.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
        contentPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(ContentControl.ContentProperty));
        contentPresenter.Bind(ContentPresenter.ContentTemplateProperty, new TemplateBinding(ContentControl.ContentTemplateProperty));
        contentPresenter.Bind(ContentPresenter.HorizontalContentAlignmentProperty, new TemplateBinding(ContentControl.HorizontalContentAlignmentProperty));
        contentPresenter.Bind(ContentPresenter.VerticalContentAlignmentProperty, new TemplateBinding(ContentControl.VerticalContentAlignmentProperty));
        rootPanel.Children.Add(contentPresenter);

        return rootPanel;
    }

    /// <summary>
    /// Inherits all of its settings from the MyMaterialDataValidationErrors resource.
    /// </summary>
    private ControlTheme CreateDataValidationErrorsTheme()
    {
        return new ControlTheme(typeof(DataValidationErrors))
        {
            BasedOn = (ControlTheme?)this.FindResource("MyMaterialDataValidationErrors"),
        };
    }

    private IDataTemplate CreateDataValidationErrorTemplate()
    {
        // Ignores the data item and builds a fresh border each time, so the error content itself
        // is never displayed, only a frame.
        return new FuncDataTemplate<object>((_, _) => CreateDataValidationErrorContent());
    }

    private Control CreateDataValidationErrorContent()
    {
        var border = new Border { BorderThickness = new Thickness(1) };
        // A resource observable updates the brush whenever the MaterialValidationErrorBrush
        // resource changes, for example on a theme switch.
        border.Bind(Border.BorderBrushProperty, border.GetResourceObservable("MaterialValidationErrorBrush"));
        return border;
    }
}
