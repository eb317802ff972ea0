using System;
using System.Collections.Generic;
using Avalonia.Markup.Xaml;
using CompiledAvaloniaXaml;
using System.ComponentModel;
using Avalonia.Controls.Converters;
using Material.Icons.Avalonia;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Styling;
using Material.Icons;
using Material.Ripple;
using Material.Styles.Controls;
using Avalonia.Data;
using Avalonia.Media.Immutable;
namespace CompiledAvaloniaXaml
{
    public partial class CompiledXamlClosures
    {
        private partial class MenuThemeClosure
        {
            /// <summary>
            /// Creates the shared context for every build method in this dictionary. When p0 is
            /// null, or offers no root object provider, RootObject is simply left unset.
            /// </summary>
            public static global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> CreateContext(global::System.IServiceProvider p0)
            {
                global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __ilg_expr_context = new global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary>(p0, new object[] {global::CompiledAvaloniaXaml.CompiledXamlClosures.XmlNamespaceInfoProvider.Singleton},
                    "avares://ElviBex.UIClient/Views/Themes/Menu.axaml");
                if (p0 != null)
                {
                    var rootObjectProvider = (Avalonia.Markup.Xaml.IRootObjectProvider)p0.GetService(typeof(Avalonia.Markup.Xaml.IRootObjectProvider));
                    if (rootObjectProvider != null)
                    {
                        var rootObject = rootObjectProvider.RootObject;
                        // This cast throws if the root object supplied is not a
                        // ResourceDictionary.
                        __ilg_expr_context.RootObject = (global::Avalonia.Controls.ResourceDictionary)rootObject;
                    }
                }
                return __ilg_expr_context;
            }

            /// <summary>
            /// Builds the template for a top-level menu item: an outer border, then a panel holding
            /// the highlighter and a ripple. The ripple contains the header presenter and the
            /// submenu popup.
            /// </summary>
            public static unsafe object Build_2(global::System.IServiceProvider p0)
            {
                global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __ilg_expr_context = CreateContext(p0);
                // The root is stored on the context before any child is built, so extensions
                // resolved further down can reach the object under construction.
                __ilg_expr_context.IntermediateRoot = new Avalonia.Controls.Border();
                object __ilg_intermediateRoot;
                __ilg_intermediateRoot = __ilg_expr_context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_intermediateRoot).BeginInit();
                var __ilg_topLevelRoot = (global::Avalonia.Controls.Border)__ilg_intermediateRoot;
                // Every PushParent is matched by a PopParent in reverse order. Extensions use this
                // parent stack to walk up from the element being built, so a skipped or reordered
                // pop would give later lookups the wrong ancestors.
                __ilg_expr_context.PushParent(__ilg_topLevelRoot);
                object __ilg_intermediateRoot1;
                __ilg_intermediateRoot1 = __ilg_intermediateRoot;
                var __ilg_topLevelRoot1 = __ilg_topLevelRoot;
                // PART_ names are how the menu item's control code finds these elements. Each name
                // is registered once in this template's name scope, so renaming one here must be
                // matched wherever that part is looked up.
                __ilg_topLevelRoot.Name = "PART_RootBorder";
                var __ilg_nameScopeRegister0 = __ilg_topLevelRoot;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_RootBorder",
                    __ilg_nameScopeRegister0
                    );
                // Only BorderThickness is forwarded to the root border. Its background and brush
                // come from the highlighter and any styles.
                __ilg_topLevelRoot1.Bind(global::Avalonia.Controls.Border.BorderThicknessProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty)
                    .ProvideValue())
                    ;
                var __ilg_intermediateRoot2 = __ilg_topLevelRoot;
                // Children added to this panel stack in insertion order. The highlighter border
                // goes in first so it draws beneath the ripple and header.
                var __ilg_item_4_0_obj = new global::Avalonia.Controls.Panel();
                var __ilg_item_4_0_il = __ilg_item_4_0_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_4_0_il).BeginInit();
                __ilg_intermediateRoot2.Child = (global::Avalonia.Controls.Control)__ilg_item_4_0_il;
                var __ilg_intermediateRoot3 = __ilg_item_4_0_il;
                var __ilg_intermediateRoot4 = __ilg_intermediateRoot3;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot4);
                var __ilg_intermediateRoot6 = __ilg_intermediateRoot4;
                var __ilg_item_5_collection = __ilg_intermediateRoot4.Children;
                var __ilg_item_5_0_obj = new global::Avalonia.Controls.Border();
                var __ilg_item_5_0_il = __ilg_item_5_0_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_5_0_il).BeginInit();
                __ilg_item_5_collection.Add((global::Avalonia.Controls.Control)__ilg_item_5_0_il);
                var __ilg_intermediateRoot7 = __ilg_item_5_0_il;
                // From here on __ilg_topLevelRoot points at the highlighter border, not the outer
                // border. The outer border is still reachable through __ilg_intermediateRoot,
                // which is what the method returns.
                __ilg_topLevelRoot = __ilg_intermediateRoot7;
                __ilg_expr_context.PushParent(__ilg_topLevelRoot);
                var __ilg_topLevelRoot2 = __ilg_topLevelRoot;
                __ilg_topLevelRoot.Name = "PART_MenuItemHighlighter";
                var __ilg_nameScopeRegister1 = __ilg_topLevelRoot;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_MenuItemHighlighter",
                    __ilg_nameScopeRegister1
                    );
                var __ilg_intermediateRoot8_dup = __ilg_intermediateRoot7;
                // A dynamic resource keeps the highlighter in step when MaterialBodyBrush is
                // replaced at runtime, for example on a theme change.
                var __ilg_constructorArg_8_Binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(
                        "MaterialBodyBrush")
                    ;
                var __ilg_expr_context2 = __ilg_expr_context;
                // ProvideTargetProperty is set only around ProvideValue so the extension knows
                // which property it is resolving for. It is cleared right after so a later
                // extension never sees a stale target. Keep this set, call and clear sequence
                // together for every extension.
                __ilg_expr_context.ProvideTargetProperty = global::Avalonia.Controls.Border.BackgroundProperty;
                var __ilg_constructorArg_8 = __ilg_constructorArg_8_Binding.ProvideValue(__ilg_expr_context2);
                __ilg_expr_context.ProvideTargetProperty = null;
                __ilg_intermediateRoot8_dup.Bind(global::Avalonia.Controls.Border.BackgroundProperty, __ilg_constructorArg_8);
                // The highlighter has square corners, so the highlight fills the item's rectangle
                // exactly.
                __ilg_topLevelRoot2.SetValue(
                    global::Avalonia.Controls.Border.CornerRadiusProperty,
                    new global::Avalonia.CornerRadius(
                        0,
                        0,
                        0,
                        0),
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                // EndInit calls run innermost first, mirroring the BeginInit order, so each child
                // finishes initialising before its parent does.
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_5_0_il).EndInit();
                var __ilg_intermediateRoot10 = __ilg_intermediateRoot6;
                var __ilg_item_6_collection = __ilg_intermediateRoot10.Children;
                var __ilg_item_6_0_obj = new global::Material.Ripple.RippleEffect();
                var __ilg_item_6_0_il = __ilg_item_6_0_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_6_0_il).BeginInit();
                __ilg_item_6_collection.Add((global::Avalonia.Controls.Control)__ilg_item_6_0_il);
                var __ilg_intermediateRoot11 = __ilg_item_6_0_il;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot11);
                var __ilg_topLevelRoot3 = __ilg_intermediateRoot11;
                __ilg_topLevelRoot3.Name = "PART_Ripple";
                var __ilg_nameScopeRegister2 = __ilg_topLevelRoot3;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_Ripple",
                    __ilg_nameScopeRegister2
                    );
                var __ilg_intermediateRoot12_dup = __ilg_intermediateRoot11;
                // The ripple colour follows MaterialFlatButtonRippleBrush dynamically, so it also
                // tracks runtime resource changes.
                var __ilg_constructorArg_9_Binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.DynamicResourceExtension(
                        "MaterialFlatButtonRippleBrush")
                    ;
                var __ilg_expr_context3 = __ilg_expr_context;
                __ilg_expr_context.ProvideTargetProperty = global::Material.Ripple.RippleEffect.RippleFillProperty;
                var __ilg_constructorArg_9 = __ilg_constructorArg_9_Binding.ProvideValue(__ilg_expr_context3);
                __ilg_expr_context.ProvideTargetProperty = null;
                __ilg_intermediateRoot12_dup.Bind(global::Material.Ripple.RippleEffect.RippleFillProperty, __ilg_constructorArg_9);
                var __ilg_intermediateRoot13 = __ilg_intermediateRoot11;
                var __ilg_intermediateRoot14 = new Avalonia.Controls.Panel();
                var __ilg_intermediateRoot15 = __ilg_intermediateRoot14;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_intermediateRoot14).BeginInit();
                __ilg_intermediateRoot13.Content = (object)__ilg_intermediateRoot14;
                var __ilg_intermediateRoot16 = __ilg_intermediateRoot15;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot16);
                var __ilg_intermediateRoot19 = __ilg_intermediateRoot16;
                var __ilg_item_8_collection = __ilg_intermediateRoot16.Children;
                var __ilg_item_8_0_obj = new global::Avalonia.Controls.Presenters.ContentPresenter();
                var __ilg_item_8_0_il = __ilg_item_8_0_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_8_0_il).BeginInit();
                __ilg_item_8_collection.Add((global::Avalonia.Controls.Control)__ilg_item_8_0_il);
                var __ilg_intermediateRoot20 = __ilg_item_8_0_il;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot20);
                var __ilg_topLevelRoot4 = __ilg_intermediateRoot20;
                __ilg_topLevelRoot4.Name = "PART_HeaderPresenter";
                var __ilg_nameScopeRegister3 = __ilg_topLevelRoot4;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_HeaderPresenter",
                    __ilg_nameScopeRegister3
                    );
                __ilg_topLevelRoot4.SetValue(
                    global::Avalonia.Layout.Layoutable.VerticalAlignmentProperty,
                    global::Avalonia.Layout.VerticalAlignment.Center,
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                var __binder = __ilg_topLevelRoot4;
                // MenuItem derives from HeaderedSelectingItemsControl, so this forwards the item's
                // Header into the presenter.
                __binder.Bind(global::Avalonia.Controls.Presenters.ContentPresenter.ContentProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.HeaderedSelectingItemsControl.
                            HeaderProperty)
                    .ProvideValue())
                    ;
                // The item's Padding becomes the header's margin inside the ripple. The ripple and
                // highlighter therefore span the full item, padding included.
                __ilg_topLevelRoot4.Bind(global::Avalonia.Layout.Layoutable.MarginProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty)
                    .ProvideValue())
                    ;
                var __ilg_attachedPropertyParent0 = __ilg_topLevelRoot4;
                var __ilg_intermediateRoot23_dup = __ilg_attachedPropertyParent0.DataTemplates;
                var __ilg_intermediateRoot24 = new global::Avalonia.Markup.Xaml.Templates.DataTemplate();
                var __ilg_intermediateRoot25 = __ilg_intermediateRoot24;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot25);
                // Only headers whose runtime type is string use this template, so they are shown
                // through AccessText and keep access-key underscores. Headers of any other type
                // are presented without it.
                __ilg_intermediateRoot25.DataType = typeof(global::System.String);
                // The template body is built lazily by Build_3, once for each header it presents,
                // not when the dictionary loads.
                __ilg_intermediateRoot25.Content = global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>(
                        (nint)(delegate*<global::System.IServiceProvider, object>)&Build_3,
                        __ilg_expr_context)
                        ;
                __ilg_expr_context.PopParent();
                ((global::System.Collections.Generic.ICollection<global::Avalonia.Controls.Templates.IDataTemplate>)__ilg_intermediateRoot23_dup).Add((global::Avalonia.Controls.Templates.IDataTemplate)__ilg_intermediateRoot24);
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_8_0_il).EndInit();
                var __ilg_intermediateRoot28 = __ilg_intermediateRoot19;
                var __ilg_item_10_collection = __ilg_intermediateRoot28.Children;
                // The popup sits inside the ripple's panel. It has no layout size of its own, so
                // it does not affect the item's measured height.
                var __ilg_item_10_0_obj = new global::Avalonia.Controls.Primitives.Popup();
                var __ilg_item_10_0_il = __ilg_item_10_0_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_10_0_il).BeginInit();
                __ilg_item_10_collection.Add((global::Avalonia.Controls.Control)__ilg_item_10_0_il);
                var __ilg_intermediateRoot29 = __ilg_item_10_0_il;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot29);
                var __ilg_topLevelRoot5 = __ilg_intermediateRoot29;
                __ilg_topLevelRoot5.Name = "PART_Popup";
                var __ilg_nameScopeRegister5 = __ilg_topLevelRoot5;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_Popup",
                    __ilg_nameScopeRegister5
                    );
                // Bottom placement opens the submenu directly under the top-level item.
                __ilg_topLevelRoot5.SetValue(
                    global::Avalonia.Controls.Primitives.Popup.PlacementProperty,
                    global::Avalonia.Controls.PlacementMode.Bottom,
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                // With light dismiss, a click outside the popup closes it. That close reaches
                // IsSubMenuOpen through the two-way binding below.
                __ilg_topLevelRoot5.SetValue(
                    global::Avalonia.Controls.Primitives.Popup.IsLightDismissEnabledProperty,
                    true,
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                // The window-manager shadow is turned off, so the card and its border are the only
                // edge the popup shows.
                __ilg_topLevelRoot5.SetValue(
                    global::Avalonia.Controls.Primitives.Popup.WindowManagerAddShadowHintProperty,
                    false,
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                // TwoWay is required here. When light dismiss closes the popup, the false value
                // flows back into the item's IsSubMenuOpen. With OneWay, the item would stay
                // marked open after an outside click, and the next click would not reopen the
                // submenu.
                __ilg_topLevelRoot5.Bind(global::Avalonia.Controls.Primitives.Popup.IsOpenProperty, new global::Avalonia.Data.TemplateBinding(
                            global::Avalonia.Controls.MenuItem.IsSubMenuOpenProperty)
                        {Mode = global::Avalonia.Data.BindingMode.TwoWay}
                        .ProvideValue())
                    ;
                var __ilg_constructorArg_12_obj = new global::Material.Styles.Controls.Card();
                var __ilg_constructorArg_12_il = __ilg_constructorArg_12_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_12_il).BeginInit();
                __ilg_topLevelRoot5.Child = (global::Avalonia.Controls.Control)__ilg_constructorArg_12_il;
                var __ilg_intermediateRoot31 = __ilg_constructorArg_12_il;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot31);
                var __ilg_topLevelRoot6 = __ilg_intermediateRoot31;
                // The card adds no padding. All spacing comes from the inner border and the items
                // presenter margin.
                __ilg_topLevelRoot6.SetValue(
                    global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty,
                    new global::Avalonia.Thickness(
                        0,
                        0,
                        0,
                        0),
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                // The popup card uses a corner radius of 2 on every corner.
                __ilg_topLevelRoot6.SetValue(
                    global::Avalonia.Controls.Primitives.TemplatedControl.CornerRadiusProperty,
                    new global::Avalonia.CornerRadius(
                        2,
                        2,
                        2,
                        2),
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                var __ilg_intermediateRoot33 = new Avalonia.Controls.Border();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_intermediateRoot33).BeginInit();
                __ilg_topLevelRoot6.Content = (object)__ilg_intermediateRoot33;
                var __ilg_intermediateRoot33_dup = __ilg_intermediateRoot33;
                __ilg_expr_context.PushParent(__ilg_intermediateRoot33_dup);
                var __ilg_topLevelRoot7 = __ilg_intermediateRoot33_dup;
                __ilg_intermediateRoot33_dup.Name = "PART_MainBorder";
                var __ilg_nameScopeRegister6 = __ilg_intermediateRoot33_dup;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_MainBorder",
                    __ilg_nameScopeRegister6
                    );
                // The 1-unit border on every side adds 2 units to both the popup's width and its
                // height.
                __ilg_topLevelRoot7.SetValue(
                    global::Avalonia.Controls.Border.BorderThicknessProperty,
                    new global::Avalonia.Thickness(
                        1,
                        1,
                        1,
                        1),
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                // A static resource is resolved once, while the template is built. Later
                // replacements of MaterialDividerBrush do not reach popups already created.
                var __ilg_constructorArg_15_Binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(
                        "MaterialDividerBrush")
                    ;
                __ilg_expr_context.ProvideTargetProperty = global::Avalonia.Controls.Border.BorderBrushProperty;
                var __ilg_constructorArg_15 = __ilg_constructorArg_15_Binding.ProvideValue(__ilg_expr_context);
                __ilg_expr_context.ProvideTargetProperty = null;
                // A static resource lookup can yield either a binding or a plain value. A binding
                // must go through Bind. Any other value is stored directly at Template priority,
                // the same priority as the other fixed values in this template.
                if (__ilg_constructorArg_15 is global::Avalonia.Data.BindingBase __ilg_borderBrushBinding)
                {
                    __ilg_topLevelRoot7.Bind(global::Avalonia.Controls.Border.BorderBrushProperty, __ilg_borderBrushBinding);
                }
                else
                {
                    __ilg_topLevelRoot7.SetValue(
                        global::Avalonia.Controls.Border.BorderBrushProperty,
                        __ilg_constructorArg_15,
                        global::Avalonia.Data.BindingPriority.Template)
                        ;
                }
                // The ScrollViewer and ItemsPresenter are not pushed as parents, so extensions
                // resolved beneath them see PART_MainBorder as their nearest parent.
                var __ilg_attachedPropertyParent1 = __ilg_intermediateRoot33_dup;
                var __ilg_constructorArg_13_obj = new global::Avalonia.Controls.ScrollViewer();
                var __ilg_constructorArg_13_il = __ilg_constructorArg_13_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_13_il).BeginInit();
                // The ScrollViewer lets a submenu taller than the available space scroll instead
                // of being clipped.
                __ilg_attachedPropertyParent1.Child = (global::Avalonia.Controls.Control)__ilg_constructorArg_13_il;
                var __ilg_intermediateRoot38 = __ilg_constructorArg_13_il;
                var __ilg_constructorArg_14_obj = new global::Avalonia.Controls.Presenters.ItemsPresenter();
                var __ilg_constructorArg_14_il = __ilg_constructorArg_14_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_14_il).BeginInit();
                __ilg_intermediateRoot38.Content = (object)__ilg_constructorArg_14_il;
                var __ilg_intermediateRoot40 = __ilg_constructorArg_14_il;
                var __ilg_topLevelRoot8 = __ilg_intermediateRoot40;
                __ilg_intermediateRoot40.Name = "PART_ItemsPresenter";
                var __ilg_nameScopeRegister7 = __ilg_intermediateRoot40;
                __ilg_expr_context.AvaloniaNameScope.Register(
                    "PART_ItemsPresenter",
                    __ilg_nameScopeRegister7
                    );
                __ilg_topLevelRoot8.Bind(global::Avalonia.Controls.Presenters.ItemsPresenter.ItemsPanelProperty, new global::Avalonia.Data.TemplateBinding(
                            global::Avalonia.Controls.ItemsControl.ItemsPanelProperty)
                        .ProvideValue())
                    ;
                // The items get 8 units above and below and none at the sides. Example: items 100
                // tall give 100 + 8 + 8 + 2 border = 118 units of card content.
                __ilg_topLevelRoot8.SetValue(
                    global::Avalonia.Layout.Layoutable.MarginProperty,
                    new global::Avalonia.Thickness(
                        0,
                        8,
                        0,
                        8),
                    global::Avalonia.Data.BindingPriority.Template)
                    ;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_14_il).EndInit();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_13_il).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_intermediateRoot33).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_12_il).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_10_0_il).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_intermediateRoot14).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_6_0_il).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_item_4_0_il).EndInit();
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_intermediateRoot1).EndInit();
                // This returns the outer PART_RootBorder through __ilg_intermediateRoot, because
                // __ilg_topLevelRoot was reassigned to an inner element earlier.
                return __ilg_intermediateRoot;
            }

            /// <summary>
            /// Builds the AccessText used for each string header. Each call creates a fresh
            /// context, so instances share no state.
            /// </summary>
            public static object Build_3(global::System.IServiceProvider p0)
            {
                global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __ilg_expr_context = CreateContext(p0);
                __ilg_expr_context.IntermediateRoot = new Avalonia.Controls.Primitives.AccessText();
                object target1 = __ilg_expr_context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)target1).BeginInit();
                var __ilg_topLevelRoot = (global::Avalonia.Controls.Primitives.AccessText)target1;
                __ilg_expr_context.PushParent(__ilg_topLevelRoot);
                global::Avalonia.Controls.Primitives.AccessText intermediateRoot3_dup = __ilg_topLevelRoot;
                var __ilg_constructorArg_16_Binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindingExtension();
                var __ilg_expr_context2 = __ilg_expr_context;
                __ilg_expr_context.ProvideTargetProperty = global::Avalonia.Controls.TextBlock.TextProperty;
                var __ilg_constructorArg_16 = __ilg_constructorArg_16_Binding.ProvideValue(__ilg_expr_context2);
                __ilg_expr_context.ProvideTargetProperty = null;
                // The compiled binding has no path, so it binds to the data context itself. Inside
                // the string data template that is the header string.
                intermediateRoot3_dup.Bind(global::Avalonia.Controls.TextBlock.TextProperty, __ilg_constructorArg_16);
                __ilg_expr_context.PopParent();
                ((global::System.ComponentModel.ISupportInitialize)target1).EndInit();
                return target1;
            }

            /// <summary>
            /// Builds a Menu control theme with a fixed background brush, a container theme for its
            /// items and a lazily built template.
            /// </summary>
            public static unsafe object Build_4(global::System.IServiceProvider p0)
            {
                global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __ilg_expr_context = CreateContext(p0);
                var topLevel1 = new Avalonia.Styling.ControlTheme();
                var topLevelParent25 = topLevel1;
                __ilg_expr_context.PushParent(topLevelParent25);
                topLevelParent25.TargetType = typeof(global::Avalonia.Controls.Menu);
                var prop67 = topLevelParent25;
                ((global::Avalonia.Styling.StyleBase)prop67).Add(
                    (global::Avalonia.Styling.SetterBase)new global::Avalonia.Styling.Setter()
                    {
                        Property = (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty,
                        Value = (object)new global::Avalonia.Media.Immutable.ImmutableSolidColorBrush(
                            global::Avalonia.Media.Color.FromUInt32(
                                16777215))
                    }
                    )
                    ;
                var prop68 = topLevelParent25;
                var __ilg_constructorArg_19_obj = new global::Avalonia.Styling.Setter();
                var __ilg_constructorArg_19_il = __ilg_constructorArg_19_obj;
                __ilg_expr_context.PushParent(__ilg_constructorArg_19_il);
                // Every item container in the menu receives the MaterialTopLevelMenuItem theme. It
                // is looked up once here, so that key must already be resolvable when this theme
                // is built.
                __ilg_constructorArg_19_il.Property = (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.ItemsControl.ItemContainerThemeProperty;
                var __ilg_constructorArg_20_Binding = new global::Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(
                        "MaterialTopLevelMenuItem")
                    ;
                var __ilg_expr_context3 = __ilg_expr_context;
                // Setter values have no avalonia property of their own, so the setter's Value
                // member is given as the target instead.
                __ilg_expr_context.ProvideTargetProperty = XamlIlHelpers.SetterValuePropertyInfo();
                var __ilg_constructorArg_20 = __ilg_constructorArg_20_Binding.ProvideValue(__ilg_expr_context3);
                __ilg_expr_context.ProvideTargetProperty = null;
                __ilg_constructorArg_19_il.Value = __ilg_constructorArg_20;
                __ilg_expr_context.PopParent();
                ((global::Avalonia.Styling.StyleBase)prop68).Add(
                    (global::Avalonia.Styling.SetterBase)__ilg_constructorArg_19_il)
                    ;
                ((global::Avalonia.Styling.StyleBase)prop67).Add(
                    (global::Avalonia.Styling.SetterBase)new global::Avalonia.Styling.Setter()
                    {
                        // Build_5 runs once for each Menu that applies this template, not once per
                        // dictionary.
                        Property = (global::Avalonia.AvaloniaProperty)global::Avalonia.Controls.Primitives.TemplatedControl.TemplateProperty,
                        Value = (object)new Avalonia.Markup.Xaml.Templates.ControlTemplate()
                            {Content = (object)global::Avalonia.Markup.Xaml.XamlIl.Runtime.XamlIlRuntimeHelpers.DeferredTransformationFactoryV3<global::Avalonia.Controls.Control>(
                                    (nint)(delegate*<global::System.IServiceProvider, object>)&Build_5,
                                    __ilg_expr_context)
                                }
                    }
                    )
                    ;
                __ilg_expr_context.PopParent();
                return (object)topLevel1;
            }

            /// <summary>
            /// Builds the Menu's template. Background, border and padding are forwarded from the
            /// Menu, and its items sit in a scrollable presenter.
            /// </summary>
            public static object Build_5(global::System.IServiceProvider p0)
            {
                global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __ilg_expr_context = CreateContext(p0);
                __ilg_expr_context.IntermediateRoot = new Avalonia.Controls.Border();
                object target4 = __ilg_expr_context.IntermediateRoot;
                ((global::System.ComponentModel.ISupportInitialize)target4).BeginInit();
                object intermediateRoot43 = target4;
                var intermediateRoot42_dup = (global::Avalonia.Controls.Border)intermediateRoot43;
                intermediateRoot42_dup.Bind(global::Avalonia.Controls.Border.BackgroundProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.TemplatedControl.BackgroundProperty)
                    .ProvideValue())
                    ;
                intermediateRoot42_dup.Bind(global::Avalonia.Controls.Border.BorderBrushProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.TemplatedControl.BorderBrushProperty)
                    .ProvideValue())
                    ;
                intermediateRoot42_dup.Bind(global::Avalonia.Controls.Border.BorderThicknessProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.TemplatedControl.BorderThicknessProperty)
                    .ProvideValue())
                    ;
                // The Menu's Padding is applied inside its border, around the scroll area.
                intermediateRoot42_dup.Bind(global::Avalonia.Controls.Decorator.PaddingProperty, new global::Avalonia.Data.TemplateBinding(
                        global::Avalonia.Controls.Primitives.TemplatedControl.PaddingProperty)
                    .ProvideValue())
                    ;
                var intermediateRoot47_dup = intermediateRoot42_dup;
                var __ilg_constructorArg_25_obj = new global::Avalonia.Controls.ScrollViewer();
                var __ilg_constructorArg_25_il = __ilg_constructorArg_25_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_25_il).BeginInit();
                intermediateRoot47_dup.Child = (global::Avalonia.Controls.Control)__ilg_constructorArg_25_il;
                var __ilg_intermediateRoot44 = __ilg_constructorArg_25_il;
                var intermediateRoot49_dup = __ilg_intermediateRoot44;
                var __ilg_constructorArg_26_obj = new global::Avalonia.Controls.Presenters.ItemsPresenter();
                var __ilg_constructorArg_26_il = __ilg_constructorArg_26_obj;
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_26_il).BeginInit();
                intermediateRoot49_dup.Content = (object)__ilg_constructorArg_26_il;
                var __ilg_intermediateRoot45 = __ilg_constructorArg_26_il;
                var intermediateRoot51_dup = __ilg_intermediateRoot45;
                var __ilg_intermediateRoot46 = intermediateRoot51_dup;
                {
                    var memberAccessor = intermediateRoot51_dup;
                    // PART_ItemsPresenter is also registered in Build_2. The two live in separate
                    // template instances with their own name scopes, so they do not collide.
                    memberAccessor.Name = "PART_ItemsPresenter";
                    var __ilg_nameScopeRegister1 = __ilg_intermediateRoot46;
                    __ilg_expr_context.AvaloniaNameScope.Register(
                        "PART_ItemsPresenter",
                        __ilg_nameScopeRegister1
                        );
                    var __ilg_target0 = __ilg_intermediateRoot46;
                    __ilg_target0.Bind(global::Avalonia.Controls.Presenters.ItemsPresenter.ItemsPanelProperty, new global::Avalonia.Data.TemplateBinding(
                            global::Avalonia.Controls.ItemsControl.ItemsPanelProperty)
                        .ProvideValue())
                        ;
                    // With Continue, Tab moves through the top-level items in turn and then leaves
                    // the menu, rather than cycling inside it or skipping it.
                    __ilg_target0.SetValue(
                        global::Avalonia.Input.KeyboardNavigation.TabNavigationProperty,
                        global::Avalonia.Input.KeyboardNavigationMode.Continue,
                        global::Avalonia.Data.BindingPriority.Template)
                        ;
                }
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_26_il).EndInit();
                ((global::System.ComponentModel.ISupportInitialize)__ilg_constructorArg_25_il).EndInit();
                ((global::System.ComponentModel.ISupportInitialize)intermediateRoot47_dup).EndInit();
                return intermediateRoot43;
            }

            /// <summary>
            /// Builds a second Menu theme that adds nothing of its own and inherits all setters
            /// from MaterialMenu.
            /// </summary>
            public static object Build_6(global::System.IServiceProvider p0)
            {
                global::XamlIlContext.Context<global::Avalonia.Controls.ResourceDictionary> __ilg_expr_context = CreateContext(p0);
                var intermediateRoot52 = new Avalonia.Styling.ControlTheme();
                var intermediateRoot53 = intermediateRoot52;
                __ilg_expr_context.PushParent(intermediateRoot53);
                intermediateRoot53.TargetType = typeof(global::Avalonia.Controls.Menu);
                var parentChildProperty22_dup = intermediateRoot53;
                var __ilg_property_assignment_31_Binding = new Avalonia.Markup.Xaml.MarkupExtensions.StaticResourceExtension(
                        "MaterialMenu")
                    ;
                var __ilg_expr_context5 = __ilg_expr_context;
                __ilg_expr_context.ProvideTargetProperty = XamlIlHelpers.ControlThemeBasedOnPropertyInfo();
                var __ilg_property_assignment_31 = __ilg_property_assignment_31_Binding.ProvideValue(__ilg_expr_context5);
                __ilg_expr_context.ProvideTargetProperty = null;
                // This cast throws if the MaterialMenu resource is anything other than a
                // ControlTheme.
                parentChildProperty22_dup.BasedOn = (Avalonia.Styling.ControlTheme)__ilg_property_assignment_31;
                __ilg_expr_context.PopParent();
                return (object)intermediateRoot52;
            }
        }
        internal partial class XmlNamespaceInfoProvider : global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider
        {
            private global::System.Collections.Generic.IReadOnlyDictionary<string, global::System.Collections.Generic.IReadOnlyList<global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo>> _xmlNamespaces;
            public static global::Avalonia.Markup.Xaml.XamlIl.Runtime.IAvaloniaXamlIlXmlNamespaceInfoProvider Singleton;
            /// <summary>
            /// Pairs a CLR namespace with the assembly that holds it. Both strings are stored
            /// exactly as given.
            /// </summary>
            private static global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo CreateNamespaceInfo(string clrNamespace, string assemblyName)
            {
                return new global::Avalonia.Markup.Xaml.XamlIl.Runtime.AvaloniaXamlIlXmlNamespaceInfo()
                {
                    ClrNamespace = clrNamespace,
                    ClrAssemblyName = assemblyName
                }
                ;
            }
        }
    }
}
