/*
 * Builds the control tree for a menu item template and returns its root border. The tree nests a
 * root border, an overlay panel (highlight and ripple layers) and a five-column grid holding the
 * icon and header, the gesture text, the check mark, the arrow and a submenu popup. That popup
 * holds a card, a border and a scroll viewer around the items presenter. Every element passed to
 * Named is registered in the name scope taken from the service provider. String headers are
 * rendered by controls that Build_29 produces, each created on demand through a data template.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Media;
using Material.Ripple;
using Material.Styles.Controls;
using Path = Avalonia.Controls.Shapes.Path;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
{
    private partial class XamlClosure_1
    {
        public static object Build_28(IServiceProvider context)
        {
            // The context may be null. Then nameScope is null, and Named still sets each Name but
            // registers nothing.
            var nameScope = context?.GetService(typeof(INameScope)) as INameScope;

            // Named returns the same element it receives, so creating, naming and registering fit
            // in one expression.
            T Named<T>(T element, string name) where T : StyledElement
            {
                element.Name = name;
                nameScope?.Register(name, element);
                return element;
            }

            // Column widths are set at Template priority, so a local value on the column overrides
            // them while ordinary style setters do not.
            static ColumnDefinition Column(GridLength width)
            {
                var column = new ColumnDefinition();
                column.SetValue(ColumnDefinition.WidthProperty, width, BindingPriority.Template);
                return column;
            }

            // This border is the value Build_28 returns. Every other element hangs below it.
            var _PART_MenuItemRootBorder = Named(new Border(), "PART_MenuItemRootBorder");
            _PART_MenuItemRootBorder.Bind(Border.BorderBrushProperty, new TemplateBinding(TemplatedControl.BorderBrushProperty));
            _PART_MenuItemRootBorder.Bind(Border.BorderThicknessProperty, new TemplateBinding(TemplatedControl.BorderThicknessProperty));

            // A Panel stacks its children in the same space. The highlighter, added first, is
            // drawn beneath the ripple.
            var _rootPanel = new Panel();
            _PART_MenuItemRootBorder.Child = _rootPanel;

            var _PART_MenuItemHighlighter = Named(new Border(), "PART_MenuItemHighlighter");
            _rootPanel.Children.Add(_PART_MenuItemHighlighter);
            // A resource observable rather than a single lookup lets the brush follow changes to
            // MaterialBodyBrush along the element's resource chain.
            _PART_MenuItemHighlighter.Bind(Border.BackgroundProperty, _PART_MenuItemHighlighter.GetResourceObservable("MaterialBodyBrush"));

            var _PART_Ripple = Named(new RippleEffect(), "PART_Ripple");
            _rootPanel.Children.Add(_PART_Ripple);
            _PART_Ripple.Bind(RippleEffect.RippleFillProperty, _PART_Ripple.GetResourceObservable("MaterialFlatButtonRippleBrush"));

            var _Template = new Grid();
            _PART_Ripple.Content = _Template;
            // The templated control's Padding becomes the grid's margin, so padding insets the
            // content inside the ripple.
            _Template.Bind(Layoutable.MarginProperty, new TemplateBinding(TemplatedControl.PaddingProperty));
            // The five columns are 16px (check and popup), star (header), auto (gesture text),
            // auto (arrow) and 20px. The last column holds nothing in this tree.
            _Template.ColumnDefinitions.Add(Column(new GridLength(16.0, GridUnitType.Pixel)));
            _Template.ColumnDefinitions.Add(Column(new GridLength(1.0, GridUnitType.Star)));
            var gestureColumn = Column(GridLength.Auto);
            // Grids that share the MenuItemIGT group under a common shared-size scope give the
            // gesture column one common width, so gesture texts in sibling items line up.
            gestureColumn.SetValue(DefinitionBase.SharedSizeGroupProperty, "MenuItemIGT", BindingPriority.Template);
            _Template.ColumnDefinitions.Add(gestureColumn);
            _Template.ColumnDefinitions.Add(Column(GridLength.Auto));
            _Template.ColumnDefinitions.Add(Column(new GridLength(20.0, GridUnitType.Pixel)));

            var headerPanel = new StackPanel();
            _Template.Children.Add(headerPanel);
            headerPanel.SetValue(Grid.ColumnProperty, 1, BindingPriority.Template);
            headerPanel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);

            var _PART_Icon = Named(new ContentPresenter(), "PART_Icon");
            headerPanel.Children.Add(_PART_Icon);
            _PART_Icon.SetValue(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Center, BindingPriority.Template);
            _PART_Icon.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // ObjectConverters.IsNotNull maps a null Icon to false, so the icon presenter takes no
            // space when there is no icon.
            _PART_Icon.Bind(Visual.IsVisibleProperty, new TemplateBinding(MenuItem.IconProperty) { Converter = ObjectConverters.IsNotNull });
            _PART_Icon.Bind(ContentPresenter.ContentProperty, new TemplateBinding(MenuItem.IconProperty));

            var _PART_HeaderPresenter = Named(new ContentPresenter(), "PART_HeaderPresenter");
            headerPanel.Children.Add(_PART_HeaderPresenter);
            _PART_HeaderPresenter.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            _PART_HeaderPresenter.Bind(ContentPresenter.ContentProperty, new TemplateBinding(HeaderedSelectingItemsControl.HeaderProperty));
            // The template matches only string headers. Each match calls Build_29 for a new
            // control, using the context captured here. Other header types go through the
            // presenter's normal template lookup.
            _PART_HeaderPresenter.DataTemplates.Add(new FuncDataTemplate<string>((_, _) => (Control)Build_29(context)));

            var _PART_InputGestureText = Named(new TextBlock(), "PART_InputGestureText");
            _Template.Children.Add(_PART_InputGestureText);
            _PART_InputGestureText.SetValue(Layoutable.MarginProperty, new Thickness(24.0, 0.0, 0.0, 0.0), BindingPriority.Template);
            _PART_InputGestureText.SetValue(Grid.ColumnProperty, 2, BindingPriority.Template);
            // The converter is looked up once, while the tree is built. If there is no current
            // application or no KeyGestureConverter resource, the binding runs without a
            // converter.
            _PART_InputGestureText.Bind(TextBlock.TextProperty, new TemplateBinding(MenuItem.InputGestureProperty)
            {
                Converter = Application.Current?.FindResource("KeyGestureConverter") as IValueConverter
            });
            _PART_InputGestureText.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            var _PART_Check = new Path();
            _Template.Children.Add(_PART_Check);
            _PART_Check.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            // Naming after the element is added to the grid changes nothing about registration.
            // The name scope comes from the context, not from the tree.
            Named(_PART_Check, "PART_Check");
            _PART_Check.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            _PART_Check.SetValue(Path.DataProperty, Geometry.Parse("F1M10,1.2L4.7,9.1 4.5,9.1 0,5.2 1.3,3.5 4.3,6.1 8.3,0 10,1.2z"), BindingPriority.Template);
            // The check stays visible with opacity 0, so it keeps its place in column 0 while
            // drawing nothing. The shown code sets no other opacity for it.
            _PART_Check.SetValue(Visual.IsVisibleProperty, true, BindingPriority.Template);
            _PART_Check.SetValue(Visual.OpacityProperty, 0.0, BindingPriority.Template);
            _PART_Check.SetValue(Layoutable.MarginProperty, new Thickness(8.0, 0.0, 8.0, 0.0), BindingPriority.Template);
            _PART_Check.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);

            var _PART_RightArrow = Named(new Path(), "PART_RightArrow");
            _Template.Children.Add(_PART_RightArrow);
            _PART_RightArrow.SetValue(Path.DataProperty, Geometry.Parse("M0,0L4,3.5 0,7z"), BindingPriority.Template);
            _PART_RightArrow.SetValue(Layoutable.MarginProperty, new Thickness(10.0, 0.0, 0.0, 0.0), BindingPriority.Template);
            _PART_RightArrow.Bind(Shape.FillProperty, new TemplateBinding(TemplatedControl.ForegroundProperty));
            _PART_RightArrow.SetValue(Layoutable.VerticalAlignmentProperty, VerticalAlignment.Center, BindingPriority.Template);
            // The arrow sits in the auto column after the gesture text, with a 10px gap on its
            // left.
            _PART_RightArrow.SetValue(Grid.ColumnProperty, 3, BindingPriority.Template);

            var _PART_Popup = new Popup();
            _Template.Children.Add(_PART_Popup);
            _PART_Popup.SetValue(Grid.ColumnProperty, 0, BindingPriority.Template);
            Named(_PART_Popup, "PART_Popup");
            _PART_Popup.SetValue(Popup.PlacementProperty, PlacementMode.Right, BindingPriority.Template);
            // With light dismiss off, clicking outside does not close the popup by itself. The
            // two-way binding to IsSubMenuOpen keeps the popup's open state and the menu item's
            // state in step in both directions.
            _PART_Popup.SetValue(Popup.IsLightDismissEnabledProperty, false, BindingPriority.Template);
            _PART_Popup.Bind(Popup.IsOpenProperty, new TemplateBinding(MenuItem.IsSubMenuOpenProperty) { Mode = BindingMode.TwoWay });

            var card = new Card();
            _PART_Popup.Child = card;
            // Zero padding lets the border below fill the card. The 8px vertical inset of the item
            // list comes from the items presenter's margin.
            card.SetValue(TemplatedControl.PaddingProperty, new Thickness(0.0, 0.0, 0.0, 0.0), BindingPriority.Template);
            card.SetValue(TemplatedControl.CornerRadiusProperty, new CornerRadius(2.0, 2.0, 2.0, 2.0), BindingPriority.Template);

            var _PART_MainBorder = Named(new Border(), "PART_MainBorder");
            card.Content = _PART_MainBorder;
            _PART_MainBorder.SetValue(Border.BorderThicknessProperty, new Thickness(1.0, 1.0, 1.0, 1.0), BindingPriority.Template);
            // Unlike the observable lookups above, this brush is resolved once, at build time. It
            // is null if the resource is missing, and later resource changes are not picked up.
            _PART_MainBorder.SetValue(Border.BorderBrushProperty, Application.Current?.FindResource("MaterialDividerBrush") as IBrush, BindingPriority.Template);

            var scrollViewer = new ScrollViewer();
            _PART_MainBorder.Child = scrollViewer;

            var _PART_ItemsPresenter = Named(new ItemsPresenter(), "PART_ItemsPresenter");
            // The scroll viewer lets a submenu list that is taller than the available space scroll
            // instead of being clipped.
            scrollViewer.Content = _PART_ItemsPresenter;
            // The presenter uses whatever ItemsPanel the templated items control defines.
            _PART_ItemsPresenter.Bind(ItemsPresenter.ItemsPanelProperty, new TemplateBinding(ItemsControl.ItemsPanelProperty));
            _PART_ItemsPresenter.SetValue(Layoutable.MarginProperty, new Thickness(0.0, 8.0, 0.0, 8.0), BindingPriority.Template);

            return _PART_MenuItemRootBorder;
        }

        // The string-header text is the one App.6 builds.
        public static object Build_29(IServiceProvider context) => ((App)Current!).CreateMenuItemAccessText();
    }
}
