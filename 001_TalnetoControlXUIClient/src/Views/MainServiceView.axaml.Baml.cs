/*
 * Builds the objects that MainServiceView's markup declares: two converters and two data templates
 * for ServiceSection items. The header template builds a DockPanel row with an icon, the section
 * header and a count badge, and hides the whole row through a multi-value converter. The content
 * template hands building over to the view's own BuildSectionContent method. The helper methods
 * reach the hosting MainServiceView through the service provider, so its resources and named
 * elements can be looked up when a template runs.
 */
using Avalonia;
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views {
    public partial class MainServiceView : global::ReactiveUI.Avalonia.ReactiveUserControl<global::Talneto.ControlX.UIClient.ViewModels.MainServiceViewModel> {
        private partial class XamlClosure_15 {
            /// <summary>
            /// Returns a new converter instance on each call; the service provider is not used.
            /// </summary>
            public static object Build_1(global::System.IServiceProvider _) {
                return new global::Talneto.ControlX.UIClient.Views.Converters.SectionTypeToIconConverter();
            }
            /// <summary>
            /// Resolves the view that owns the markup being loaded. A null provider, a missing root
            /// provider, or a root of another type all give null, so callers must accept a null
            /// root.
            /// </summary>
            private static MainServiceView FindRootView(global::System.IServiceProvider serviceProvider) {
                var rootObjectProvider = serviceProvider?.GetService(typeof (global::Avalonia.Markup.Xaml.IRootObjectProvider)) as global::Avalonia.Markup.Xaml.IRootObjectProvider;
                return rootObjectProvider?.RootObject as MainServiceView;
            }
            /// <summary>
            /// Searches the root's resources and the resources above it for the key. A null root or
            /// a missing key gives null, which leaves the binding that uses it with no converter.
            /// </summary>
            private static object FindResource(MainServiceView root, string key) {
                return root != null && root.TryFindResource(key, out var value) ? value : null;
            }
            /// <summary>
            /// Gives the name scope used to resolve elements by name, such as "fict" in Build_4, or
            /// null when there is no root.
            /// </summary>
            private static global::Avalonia.Controls.INameScope FindNameScope(MainServiceView root) {
                return root != null ? global::Avalonia.Controls.NameScope.GetNameScope(root) : null;
            }
            public static object Build_2(global::System.IServiceProvider _) {
                return new global::Talneto.ControlX.UIClient.Views.Converters.SectionVisibilityInSimpleMode();
            }
            /// <summary>
            /// The template ignores the section and scope arguments. Each time it is applied it
            /// builds a fresh control tree through Build_4, and that tree takes its bound values
            /// from the inherited DataContext, which is the ServiceSection.
            /// </summary>
            public static object Build_3(global::System.IServiceProvider serviceProvider) {
                return new global::Avalonia.Controls.Templates.FuncDataTemplate<global::Talneto.ControlX.UIClient.ViewModels.ServiceSection>(
                    (section, scope) => (global::Avalonia.Controls.Control)Build_4(serviceProvider));
            }
            public static object Build_4(global::System.IServiceProvider serviceProvider) {
                var root = FindRootView(serviceProvider);
                var __ret = new global::Avalonia.Controls.DockPanel();
                // With LastChildFill off, the badge docked right keeps its own size instead of
                // stretching over the middle of the row.
                __ret.LastChildFill = false;
                __ret.Margin = new global::Avalonia.Thickness(0, 0, 0, 0);
                // Row visibility combines two inputs, in this order: the section itself and the
                // Text of the element named "fict". The converter comes from the
                // "SectionVisibilityInSimpleMode" resource, so the row reacts whenever either
                // input changes.
                var __binding_0 = new global::Avalonia.Data.MultiBinding{
                    Converter = FindResource(root, "SectionVisibilityInSimpleMode") as global::Avalonia.Data.Converters.IMultiValueConverter
                };
                // A binding with no path yields the DataContext, so the converter receives the
                // whole ServiceSection as its first value.
                __binding_0.Bindings.Add(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension());
                __binding_0.Bindings.Add(new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension{
                    Path = new global::Avalonia.Data.CompiledBindingPathBuilder().ElementName(FindNameScope(root), "fict").Property(global::Avalonia.Controls.TextBlock.TextProperty, global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor).Build(),
                });
                __ret.Bind(global::Avalonia.Visual.IsVisibleProperty, __binding_0);
                {
                    var __ret_2 = new global::Material.Icons.Avalonia.MaterialIcon();
                    // With no path set, the section object itself goes to the "GetIconForSection"
                    // converter, which must turn it into a MaterialIcon kind.
                    var __binding_1 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension{
                        Converter = FindResource(root, "GetIconForSection") as global::Avalonia.Data.Converters.IValueConverter
                    };
                    __ret_2.Bind(global::Material.Icons.Avalonia.MaterialIcon.KindProperty, __binding_1);
                    __ret_2.Width = 24;
                    __ret_2.Height = 24;
                    __ret_2.Margin = new global::Avalonia.Thickness(2, 4, 10, 4);
                    __ret_2.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                    global::Avalonia.Controls.DockPanel.SetDock(__ret_2, global::Avalonia.Controls.Dock.Left);
                    __ret.Children.Add(__ret_2);
                }
                {
                    var __ret_3 = new global::Avalonia.Controls.TextBlock();
                    var __binding_2 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension{
                        // Uses an INPC accessor, so the text follows later changes to Header, not
                        // just its first value.
                        Path = new global::Avalonia.Data.CompiledBindingPathBuilder().Property(new global::Avalonia.Data.Core.ClrPropertyInfo("Header", (o) => ((global::Talneto.ControlX.UIClient.ViewModels.ServiceSection)o).Header, null, typeof(string)), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build(),
                    };
                    __ret_3.Bind(global::Avalonia.Controls.TextBlock.TextProperty, __binding_2);
                    __ret_3.Classes.Add("Subtitle2");
                    __ret_3.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                    global::Avalonia.Controls.DockPanel.SetDock(__ret_3, global::Avalonia.Controls.Dock.Left);
                    __ret.Children.Add(__ret_3);
                }
                {
                    var __ret_4 = new global::Avalonia.Controls.Grid();
                    var __binding_3 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension{
                        // Applying logical not twice turns the integer into a boolean. A
                        // NotifyCount of 0 becomes true and then false, so the badge hides; 3
                        // becomes false and then true, so it shows.
                        Path = new global::Avalonia.Data.CompiledBindingPathBuilder().Not().Not().Property(new global::Avalonia.Data.Core.ClrPropertyInfo("NotifyCount", (o) => ((global::Talneto.ControlX.UIClient.ViewModels.ServiceSection)o).NotifyCount, null, typeof(int)), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build(),
                    };
                    __ret_4.Bind(global::Avalonia.Visual.IsVisibleProperty, __binding_3);
                    __ret_4.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                    global::Avalonia.Controls.DockPanel.SetDock(__ret_4, global::Avalonia.Controls.Dock.Right);
                    __ret_4.Opacity = 0.8;
                    {
                        var __ret_5 = new global::Avalonia.Controls.Shapes.Ellipse();
                        // Uses a resource observable rather than a single lookup, so the fill
                        // follows later changes to the brush resource, such as a theme switch.
                        __ret_5.Bind(global::Avalonia.Controls.Shapes.Shape.FillProperty, __ret_5.GetResourceObservable("MaterialPrimaryDarkBrush"));
                        __ret_5.Width = 24;
                        __ret_5.Height = 24;
                        __ret_5.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                        __ret_5.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center;
                        __ret_4.Children.Add(__ret_5);
                    }
                    {
                        var __ret_6 = new global::Avalonia.Controls.TextBlock();
                        var __binding_5 = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension{
                            Path = new global::Avalonia.Data.CompiledBindingPathBuilder().Property(new global::Avalonia.Data.Core.ClrPropertyInfo("NotifyCount", (o) => ((global::Talneto.ControlX.UIClient.ViewModels.ServiceSection)o).NotifyCount, null, typeof(int)), global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings.PropertyInfoAccessorFactory.CreateInpcPropertyAccessor).Build(),
                        };
                        // Shows the same NotifyCount that controls the badge's visibility, drawn
                        // centred over the 24 by 24 ellipse in the same Grid cell.
                        __ret_6.Bind(global::Avalonia.Controls.TextBlock.TextProperty, __binding_5);
                        __ret_6.Bind(global::Avalonia.Controls.TextBlock.ForegroundProperty, __ret_6.GetResourceObservable("MaterialPrimaryForegroundBrush"));
                        __ret_6.Classes.Add("Caption");
                        __ret_6.VerticalAlignment = global::Avalonia.Layout.VerticalAlignment.Center;
                        __ret_6.HorizontalAlignment = global::Avalonia.Layout.HorizontalAlignment.Center;
                        __ret_4.Children.Add(__ret_6);
                    }
                    __ret.Children.Add(__ret_4);
                }
                return __ret;
            }
            /// <summary>
            /// The content template builds nothing itself. Each time it is applied, it looks up the
            /// root view again and returns whatever BuildSectionContent produces, so the section
            /// body is defined in the view's code.
            /// </summary>
            public static object Build_5(global::System.IServiceProvider serviceProvider) {
                return new global::Avalonia.Controls.Templates.FuncDataTemplate<global::Talneto.ControlX.UIClient.ViewModels.ServiceSection>(
                    (section, scope) => (global::Avalonia.Controls.Control)FindRootView(serviceProvider).BuildSectionContent());
            }
        }
    }
}
