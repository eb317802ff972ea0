/*
 * Builds in code a ControlTheme for Avalonia's NumericUpDown, and the visual tree its template
 * produces. BuildNumericUpDownTheme sets the control's background, border and template. It then
 * adds nested styles that reach into named template parts for hover and focus underline states,
 * border minimum height, hint text layout and an underline brush transition. The template builder
 * nests DockPanel, Border, Grid, ButtonSpinner and TextBox. It registers each PART_ name in the
 * supplied name scope and forwards the control's own properties to those parts through
 * TemplateBinding. It also attaches a number-only behaviour to the text box, bound to the
 * control's Minimum and Maximum.
 */
using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;
using Talneto.ControlX.UIClient.Views.Behaviours;
using Material.Styles.Assists;
using Material.Styles.Controls;

namespace Talneto.ControlX.UIClient
{
    public partial class App : Application
    {
        /// <summary>
        /// Runs each time the FuncControlTemplate is applied to a NumericUpDown, so every control
        /// gets its own tree. The control finds its spinner and text box by the names registered in
        /// nameScope, so changing a PART_ string here without matching it elsewhere leaves those
        /// parts unconnected.
        /// </summary>
        private static Control BuildNumericUpDownSpinnerTemplate(INameScope nameScope)
        {
            var rootPanel = new DockPanel { Name = "PART_RootPanel" };
            nameScope.Register("PART_RootPanel", rootPanel);

            var rootBorder = new Border { Name = "PART_RootBorder" };
            rootPanel.Children.Add(rootBorder);
            nameScope.Register("PART_RootBorder", rootBorder);
            // Template priority lets local values and higher-priority sources on this border
            // replace these defaults. Clipping with a zero corner radius keeps the inner content
            // inside the rectangular border.
            rootBorder.SetValue(Visual.ClipToBoundsProperty, true, BindingPriority.Template);
            rootBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(0), BindingPriority.Template);
            // The ~ indexer installs a TemplateBinding, so margin, background, border and max
            // height set on the NumericUpDown are passed down to this border.
            rootBorder[~Layoutable.MarginProperty] = new TemplateBinding(Layoutable.MarginProperty);
            rootBorder[~Border.BackgroundProperty] = new TemplateBinding(TemplatedControl.BackgroundProperty);
            rootBorder[~Border.BorderBrushProperty] = new TemplateBinding(TemplatedControl.BorderBrushProperty);
            rootBorder[~Border.BorderThicknessProperty] = new TemplateBinding(TemplatedControl.BorderThicknessProperty);
            rootBorder[~Layoutable.MaxHeightProperty] = new TemplateBinding(Layoutable.MaxHeightProperty);

            var grid = new Grid();
            rootBorder.Child = grid;
            grid.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            grid.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);

            var spinner = new ButtonSpinner { Name = "PART_Spinner" };
            grid.Children.Add(spinner);
            nameScope.Register("PART_Spinner", spinner);
            spinner[~TemplatedControl.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty);
            spinner[~TemplatedControl.PaddingProperty] = new TemplateBinding(TemplatedControl.PaddingProperty);
            spinner.SetValue(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch, BindingPriority.Template);
            // The spinner itself cannot take focus, so keyboard focus goes to the text box it
            // hosts.
            spinner.SetValue(InputElement.FocusableProperty, false, BindingPriority.Template);
            spinner.SetValue(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Stretch, BindingPriority.Template);
            // Spin permission, button visibility and button placement follow the NumericUpDown's
            // own settings.
            spinner[~ButtonSpinner.AllowSpinProperty] = new TemplateBinding(NumericUpDown.AllowSpinProperty);
            spinner[~ButtonSpinner.ShowButtonSpinnerProperty] = new TemplateBinding(NumericUpDown.ShowButtonSpinnerProperty);
            spinner[~ButtonSpinner.ButtonSpinnerLocationProperty] = new TemplateBinding(NumericUpDown.ButtonSpinnerLocationProperty);

            var textBox = new TextBox { Name = "PART_TextBox" };
            // The text box is placed as the spinner's content, so the spin buttons and the typed
            // value sit in one field.
            spinner.Content = textBox;
            nameScope.Register("PART_TextBox", textBox);
            textBox.SetValue(Layoutable.MarginProperty, new Thickness(0), BindingPriority.Template);
            textBox.SetValue(TemplatedControl.BorderThicknessProperty, new Thickness(0), BindingPriority.Template);
            textBox.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            textBox[~TextBlock.FontFamilyProperty] = new TemplateBinding(TemplatedControl.FontFamilyProperty);
            textBox[~TextBlock.FontSizeProperty] = new TemplateBinding(TemplatedControl.FontSizeProperty);
            textBox[~TextBlock.FontStyleProperty] = new TemplateBinding(TemplatedControl.FontStyleProperty);
            textBox[~TextBlock.FontWeightProperty] = new TemplateBinding(TemplatedControl.FontWeightProperty);
            textBox[~TextBlock.ForegroundProperty] = new TemplateBinding(TemplatedControl.ForegroundProperty);
            textBox[~TextFieldAssist.LabelProperty] = new TemplateBinding(TextFieldAssist.LabelProperty);
            textBox[~TextBox.WatermarkProperty] = new TemplateBinding(NumericUpDown.WatermarkProperty);
            textBox[~DataValidationErrors.ErrorsProperty] = new TemplateBinding(DataValidationErrors.ErrorsProperty);
            textBox[~TextBox.IsReadOnlyProperty] = new TemplateBinding(NumericUpDown.IsReadOnlyProperty);
            textBox[~TextBox.TextProperty] = new TemplateBinding(NumericUpDown.TextProperty);
            textBox.SetValue(TextBox.AcceptsReturnProperty, false, BindingPriority.Template);
            textBox.SetValue(TextBox.TextWrappingProperty, TextWrapping.NoWrap, BindingPriority.Template);
            // The theme is looked up on every template build. If Current is null or the resource
            // is not a ControlTheme, the as cast yields null and Theme is set to null.
            textBox.SetValue(StyledElement.ThemeProperty, Current?.FindResource("MaterialOnlyPresenterTextBox") as ControlTheme, BindingPriority.Template);

            // Adding to the collection returned by GetBehaviors attaches the behaviour to this
            // text box.
            var behaviors = Interaction.GetBehaviors(textBox);
            var numberOnlyBehavior = new NumberOnlyTextBoxBehavior();
            // Maximum and Minimum are bound through the text box's templated parent, the
            // NumericUpDown: the behaviour is outside the visual tree, so it has neither an ancestor
            // nor a templated parent of its own. Both bounds feed the digits-only behaviour, so typed
            // input stays within the field's range.
            numberOnlyBehavior.Bind(NumberOnlyTextBoxBehavior.MaximumProperty, new Binding("TemplatedParent.Maximum")
            {
                Source = textBox
            });
            // This is the same kind of binding as the Maximum one above, written with the !
            // indexer shorthand instead of Bind.
            numberOnlyBehavior[!NumberOnlyTextBoxBehavior.MinimumProperty] = new Binding("TemplatedParent.Minimum") { Source = textBox };
            behaviors.Add(numberOnlyBehavior);

            return rootPanel;
        }

        /// <summary>
        /// Returns a new theme on each call. Nesting() limits every child style to NumericUpDown
        /// controls using this theme, and Template() makes the selector match elements inside the
        /// template rather than the control itself.
        /// </summary>
        private static ControlTheme BuildNumericUpDownTheme()
        {
            var theme = new ControlTheme(typeof(NumericUpDown));

            theme.Setters.Add(new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("MaterialTextFieldBoxBackgroundBrush")));
            theme.Setters.Add(new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(16777215u)));
            theme.Setters.Add(new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)));
            // The templatedParent argument is unused because every link to the control goes
            // through TemplateBinding inside the built tree.
            theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
                new FuncControlTemplate((templatedParent, nameScope) => BuildNumericUpDownSpinnerTemplate(nameScope))));

            // While the pointer is over the NumericUpDown, a template MaterialUnderline named
            // "Underline" is marked as hovered.
            var hoveredUnderline = new Style(x => x.Nesting().Class(":pointerover").Template().OfType<MaterialUnderline>().Name("Underline"));
            hoveredUnderline.Setters.Add(new Setter(MaterialUnderline.IsHoveredProperty, true));
            theme.Children.Add(hoveredUnderline);

            // The :focus-within state matches while focus is anywhere inside the control, such as
            // in the inner text box, and marks the underline active.
            var focusedUnderline = new Style(x => x.Nesting().Class(":focus-within").Template().OfType<MaterialUnderline>().Name("Underline"));
            focusedUnderline.Setters.Add(new Setter(MaterialUnderline.IsActiveProperty, true));
            theme.Children.Add(focusedUnderline);

            var rootBorder = new Style(x => x.Nesting().Template().OfType<Border>().Name("PART_RootBorder"));
            rootBorder.Setters.Add(new Setter(Border.BorderBrushProperty, new DynamicResourceExtension("MaterialTextBoxBorderBrush")));
            // The root border gets a minimum height of 24.
            rootBorder.Setters.Add(new Setter(Layoutable.MinHeightProperty, 24d));
            theme.Children.Add(rootBorder);

            var hintsText = new Style(x => x.Nesting().Template().OfType<TextBlock>().Name("PART_HintsText"));
            hintsText.Setters.Add(new Setter(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Bottom));
            // Places hint text at the bottom with a 3-pixel gap above it, at font size 12.
            hintsText.Setters.Add(new Setter(Layoutable.MarginProperty, new Thickness(0, 3, 0, 0)));
            hintsText.Setters.Add(new Setter(TextBlock.FontSizeProperty, 12d));
            theme.Children.Add(hintsText);

            var underline = new Style(x => x.Nesting().Template().OfType<MaterialUnderline>().Name("PART_Underline"));
            underline.Setters.Add(new Setter(Animatable.TransitionsProperty, new Transitions
            {
                new BrushTransition
                {
                    // 2,500,000 ticks at 100 ns each is 250 ms, so ActiveBrush changes fade
                    // linearly over a quarter second.
                    Duration = TimeSpan.FromTicks(2500000L),
                    Property = MaterialUnderline.ActiveBrushProperty,
                    Easing = new LinearEasing()
                }
            }));
            theme.Children.Add(underline);

            return theme;
        }
    }
}
