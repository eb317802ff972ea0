using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
namespace CompiledAvaloniaXaml {
    public partial class hj {
        private partial class XamlClosure_36 {
            /// <summary>
            /// Builds the header template: a bordered grid with the arrow icon in column 1. Every
            /// visual property comes from the templated control, so the host sets the look.
            /// </summary>
            public static object Build_2(IServiceProvider P_0) {
                var nameScope = P_0.GetService(typeof(INameScope)) as INameScope;

                var rootBorder = new Border { Name = "PART_RootBorder" };
                // Registered so templates and styles can find the border by its PART_ name. When
                // no name scope is supplied the registration is skipped and the lookup finds
                // nothing.
                nameScope?.Register("PART_RootBorder", rootBorder);
                rootBorder.Bind(Border.BackgroundProperty, new TemplateBinding(TemplatedControl.BackgroundProperty).ProvideValue());
                rootBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty).ProvideValue());
                rootBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty).ProvideValue());
                rootBorder.Bind(Border.CornerRadiusProperty, new TemplateBinding(TemplatedControl.CornerRadiusProperty).ProvideValue());

                var grid = new Grid();
                grid.ColumnDefinitions.Add(new ColumnDefinition(1, GridUnitType.Star));
                // Column 1 holds the icon and is given a fixed pixel width of 0, while column 0
                // takes all the remaining space.
                grid.ColumnDefinitions.Add(new ColumnDefinition(0, GridUnitType.Pixel));
                rootBorder.Child = grid;

                var iconHost = new Border {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                };
                Grid.SetColumn(iconHost, 1);
                grid.Children.Add(iconHost);

                var expandIcon = new Path {
                    Name = "PART_ExpandIcon",
                    Width = 24.0,
                    Height = 24.0,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Data = Geometry.Parse("M8.59,16.58L13.17,12L8.59,7.41L10,6L16,12L10,18L8.59,16.58Z")
                };
                // The arrow is filled with the control's Foreground, so it follows the text colour
                // in every state.
                expandIcon.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty).ProvideValue());
                iconHost.Child = expandIcon;
                // The rotation styles select this Path by the name "PART_ExpandIcon", so the Name
                // and this registration must keep that exact string.
                nameScope?.Register("PART_ExpandIcon", expandIcon);

                return rootBorder;
            }
            /// <summary>
            /// The geometry draws a chevron pointing right, so rotate(-90deg) turns it up and
            /// rotate(90deg) turns it down, since positive angles rotate clockwise on screen. This
            /// theme shows up when unchecked and down when checked.
            /// </summary>
            public static object Build_3(IServiceProvider P_0) {
                // BasedOn resolves the shared toggle-button part at load time, so the
                // "ExpanderToggleButtonPart" resource must exist in scope. This theme only adds
                // the arrow rotation on top of it.
                var theme = new ControlTheme(typeof(ToggleButton)) {
                    BasedOn = (ControlTheme)new StaticResourceExtension("ExpanderToggleButtonPart").ProvideValue(P_0)
                };
                // The unchecked look is the default rule and the checked rule is added after it.
                // When IsChecked is true both rules match, and the later one must win, so keep
                // this order.
                theme.Add(new Style(x => x.Nesting().Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(-90deg)")) }
                });
                theme.Add(new Style(x => x.Nesting().PropertyEquals(ToggleButton.IsCheckedProperty, true).Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(90deg)")) }
                });
                return theme;
            }
            /// <summary>
            /// Same structure as Build_3 with the angles swapped: down when unchecked, up when
            /// checked.
            /// </summary>
            public static object Build_4(IServiceProvider P_0) {
                var theme = new ControlTheme(typeof(ToggleButton)) {
                    BasedOn = (ControlTheme)new StaticResourceExtension("ExpanderToggleButtonPart").ProvideValue(P_0)
                };
                theme.Add(new Style(x => x.Nesting().Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(90deg)")) }
                });
                theme.Add(new Style(x => x.Nesting().PropertyEquals(ToggleButton.IsCheckedProperty, true).Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(-90deg)")) }
                });
                return theme;
            }
            /// <summary>
            /// Down when unchecked and up when checked, matching Build_4.
            /// </summary>
            public static object Build_5(IServiceProvider P_0) {
                var theme = new ControlTheme(typeof(ToggleButton)) {
                    BasedOn = (ControlTheme)new StaticResourceExtension("ExpanderToggleButtonPart").ProvideValue(P_0)
                };
                theme.Add(new Style(x => x.Nesting().Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(90deg)")) }
                });
                theme.Add(new Style(x => x.Nesting().PropertyEquals(ToggleButton.IsCheckedProperty, true).Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(-90deg)")) }
                });
                return theme;
            }
            /// <summary>
            /// Up when unchecked and down when checked, matching Build_3.
            /// </summary>
            public static object Build_6(IServiceProvider P_0) {
                var theme = new ControlTheme(typeof(ToggleButton)) {
                    BasedOn = (ControlTheme)new StaticResourceExtension("ExpanderToggleButtonPart").ProvideValue(P_0)
                };
                theme.Add(new Style(x => x.Nesting().Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(-90deg)")) }
                });
                theme.Add(new Style(x => x.Nesting().PropertyEquals(ToggleButton.IsCheckedProperty, true).Template().OfType<Path>().Name("PART_ExpandIcon")) {
                    Setters = { new Setter(Visual.RenderTransformProperty, TransformOperations.Parse("rotate(90deg)")) }
                });
                return theme;
            }
        }
    }
}
