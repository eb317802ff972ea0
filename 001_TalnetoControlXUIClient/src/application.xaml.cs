/*
 * Builds the visual tree and control theme for a numeric spinner whose text box accepts a
 * two-digit value. Build_6 assembles the templated control's parts and forwards its properties
 * into them. Build_7 produces a ButtonSpinner theme whose nested styles fill the repeat buttons
 * with arrow shapes from Build_8 and Build_9. The same theme swaps in a whole template from
 * Build_10 or Build_11, depending on the spinner's :right or :left state. Names are registered in
 * one scope, which the templated control uses to find its PART_ elements after Complete is called.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Media;
using Avalonia.Styling;
using Material.Styles.Assists;
using Path = Avalonia.Controls.Shapes.Path;

namespace Talneto.ControlX.UIClient;

public partial class App : Avalonia.Application
{

        #region Xaml

        private partial class XamlClosure_1
        {
            /// <summary>
            /// Returns the root DockPanel of the numeric control's template. Every TemplateBinding
            /// here forwards a property of the templated parent, so values set on the control reach
            /// the inner parts. Values set with Template priority act as defaults for the template,
            /// and a local value set on the element itself still overrides them.
            /// </summary>
            public static object Build_6(IServiceProvider serviceProvider)
            {
                var rootPanel = new DockPanel { Name = "PART_RootPanel" };
                // The scope is attached to the root so lookups of the PART_ names made from the
                // templated parent resolve within this tree.
                var nameScope = new NameScope();
                NameScope.SetNameScope(rootPanel, nameScope);
                nameScope.Register("PART_RootPanel", rootPanel);

                var rootBorder = new Border { Name = "PART_RootBorder" };
                rootPanel.Children.Add(rootBorder);
                nameScope.Register("PART_RootBorder", rootBorder);
                // Clipping keeps children from drawing outside the border's bounds.
                rootBorder.SetValue(Visual.ClipToBoundsProperty, true, BindingPriority.Template);
                rootBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(0, 0, 0, 0), BindingPriority.Template);
                rootBorder.Bind(Layoutable.MarginProperty, new TemplateBinding(Layoutable.MarginProperty));
                rootBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty));
                rootBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
                rootBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));
                rootBorder.Bind(Layoutable.MaxHeightProperty, new TemplateBinding(Layoutable.MaxHeightProperty));

                var grid = new Grid();
                rootBorder.Child = grid;
                grid.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                grid.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);

                // The spinner has no Name lookup of its own beyond this registration; removing it
                // from the scope would leave the templated parent unable to find PART_Spinner.
                var spinner = new ButtonSpinner { Name = "PART_Spinner" };
                grid.Children.Add(spinner);
                nameScope.Register("PART_Spinner", spinner);
                spinner.Bind(TemplatedControl.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
                spinner.Bind(TemplatedControl.PaddingProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
                spinner.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
                // Keeping the spinner out of focus lets keyboard focus land on the text box inside
                // it.
                spinner.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
                spinner.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
                // These three bindings hand the spin settings from the numeric control to the
                // spinner, which draws and enables the buttons.
                spinner.Bind(ButtonSpinner.AllowSpinProperty, new TemplateBinding(NumericUpDown.AllowSpinProperty));
                spinner.Bind(ButtonSpinner.ShowButtonSpinnerProperty, new TemplateBinding(NumericUpDown.ShowButtonSpinnerProperty));
                spinner.Bind(ButtonSpinner.ButtonSpinnerLocationProperty, new TemplateBinding(NumericUpDown.ButtonSpinnerLocationProperty));

                var textBox = new MaskedTextBox { Name = "PART_TextBox" };
                spinner.Content = textBox;
                nameScope.Register("PART_TextBox", textBox);
                textBox.SetValue(Layoutable.MarginProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);
                // Under the MaskedTextProvider rules, each 0 is a required digit, so the box holds
                // exactly two digits.
                textBox.SetValue(MaskedTextBox.MaskProperty, "00", BindingPriority.Template);
                textBox.SetValue(MaskedTextBox.ResetOnPromptProperty, true, BindingPriority.Template);
                textBox.SetValue(MaskedTextBox.ResetOnSpaceProperty, true, BindingPriority.Template);
                textBox.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0), BindingPriority.Template);
                textBox.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                textBox.Bind(TextBlock.FontFamilyProperty, new TemplateBinding(TemplatedControl.FontFamilyProperty));
                textBox.Bind(TextBlock.FontSizeProperty, new TemplateBinding(TemplatedControl.FontSizeProperty));
                textBox.Bind(TextBlock.FontStyleProperty, new TemplateBinding(TemplatedControl.FontStyleProperty));
                textBox.Bind(TextBlock.FontWeightProperty, new TemplateBinding(TemplatedControl.FontWeightProperty));
                textBox.Bind(TextBlock.ForegroundProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
                textBox.Bind(TextFieldAssist.LabelProperty, new TemplateBinding(TextFieldAssist.LabelProperty));
                textBox.Bind(TextBox.WatermarkProperty, new TemplateBinding(NumericUpDown.WatermarkProperty));
                textBox.Bind(DataValidationErrors.ErrorsProperty, new TemplateBinding(DataValidationErrors.ErrorsProperty));
                textBox.Bind(TextBox.IsReadOnlyProperty, new TemplateBinding(NumericUpDown.IsReadOnlyProperty));
                // Text flows in from the templated parent's Text property, so the numeric control
                // stays the owner of the value and its formatting.
                textBox.Bind(TextBox.TextProperty, new TemplateBinding(NumericUpDown.TextProperty));
                textBox.SetValue(TextBox.AcceptsReturnProperty, false, BindingPriority.Template);
                textBox.SetValue(TextBox.TextWrappingProperty, TextWrapping.NoWrap, BindingPriority.Template);
                // The theme is applied only when the resource resolves to a ControlTheme;
                // otherwise the text box keeps its default look.
                if (new StaticResourceExtension("MaterialOnlyPresenterTextBox").ProvideValue(serviceProvider) is ControlTheme textBoxTheme)
                {
                    textBox.SetValue(StyledElement.ThemeProperty, textBoxTheme, BindingPriority.Template);
                }

                // Complete seals the scope, so it must come after the last Register call.
                nameScope.Complete();
                return rootPanel;
            }

            /// <summary>
            /// Returns a ButtonSpinner theme. Dynamic resources let the brushes follow later
            /// resource changes such as a theme switch.
            /// </summary>
            public static object Build_7(IServiceProvider serviceProvider)
            {
                var theme = new ControlTheme(typeof(ButtonSpinner));
                theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
                theme.Setters.Add(new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
                theme.Setters.Add(new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center));
                theme.Setters.Add(new Setter(TemplatedControl.ForegroundProperty,
                    new DynamicResourceExtension("MaterialPrimaryMidForegroundBrush").ProvideValue(serviceProvider)));
                theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty,
                    new DynamicResourceExtension("MaterialTextAreaBorderBrush").ProvideValue(serviceProvider)));

                // Nesting().Template() targets the RepeatButton named PART_IncreaseButton inside
                // the spinner's own template, not inside any control nested in it.
                var increaseButtonStyle = new Style(x => x.Nesting().Template().OfType<RepeatButton>().Name("PART_IncreaseButton"));
                increaseButtonStyle.Setters.Add(new Setter(ContentControl.ContentProperty,
                    new FuncTemplate<Control>(() => (Control)Build_8(serviceProvider))));
                theme.Children.Add(increaseButtonStyle);

                var decreaseButtonStyle = new Style(x => x.Nesting().Template().OfType<RepeatButton>().Name("PART_DecreaseButton"));
                decreaseButtonStyle.Setters.Add(new Setter(ContentControl.ContentProperty,
                    new FuncTemplate<Control>(() => (Control)Build_9(serviceProvider))));
                theme.Children.Add(decreaseButtonStyle);

                // While the spinner carries the :right state, this setter replaces its whole
                // template with the tree from Build_10.
                var rightStyle = new Style(x => x.Nesting().Class(":right"));
                rightStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate((parent, scope) => (Control)Build_10(parent, scope))));
                theme.Children.Add(rightStyle);

                var leftStyle = new Style(x => x.Nesting().Class(":left"));
                leftStyle.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
                    new FuncControlTemplate((parent, scope) => (Control)Build_11(parent, scope))));
                theme.Children.Add(leftStyle);

                return theme;
            }

            /// <summary>
            /// Builds the increase button's arrow as a filled Path.
            /// </summary>
            public static object Build_8(IServiceProvider serviceProvider)
            {
                var path = new Path();
                // The path resolves to the nearest ButtonSpinner above the arrow, at ancestor
                // level 0, and to its Foreground, so the arrow's fill matches the spinner's text
                // colour.
                var foregroundPath = new CompiledBindingPathBuilder()
                    .Ancestor(typeof(ButtonSpinner), 0)
                    .Property(TemplatedControl.ForegroundProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
                    .Build();
                path.Bind(Shape.FillProperty, new CompiledBindingExtension(foregroundPath).ProvideValue(serviceProvider));
                path.SetValue(Layoutable.WidthProperty, 8d, BindingPriority.Template);
                path.SetValue(Layoutable.HeightProperty, 4d, BindingPriority.Template);
                // Uniform stretch scales the geometry to fit the 8 by 4 box while keeping its
                // proportions.
                path.SetValue(Shape.StretchProperty, Stretch.Uniform, BindingPriority.Template);
                path.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
                path.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
                path.SetValue(Path.DataProperty, Geometry.Parse("M0,5 L4.5,.5 9,5 6,5 4.5,3.5 3,5 z"), BindingPriority.Template);
                return path;
            }

            // The down arrow and the two spinner layouts are the ones App.2 and App.3 build; the
            // layouts take the template's name scope, so ButtonSpinner finds its PART_ elements.
            public static object Build_9(IServiceProvider serviceProvider) => CreateSpinnerArrow();

            /// <summary>
            /// Application.Current is cast to App, so this works only while an App instance is the
            /// running application; a parent that is not a ButtonSpinner makes the cast throw.
            /// </summary>
            public static object Build_10(TemplatedControl parent, INameScope scope) =>
                ((App)Current!).CreateButtonSpinnerTemplate((ButtonSpinner)parent, scope);

            /// <summary>
            /// Same requirements as Build_10; this variant serves the :left state.
            /// </summary>
            public static object Build_11(TemplatedControl parent, INameScope scope) =>
                ((App)Current!).CreateButtonSpinnerContent((ButtonSpinner)parent, scope);
        }
        #endregion

}
