/*
 * Declares GroupItemList's nested item type, which pairs a control, its IViewFor and a content
 * object.
 */
using Avalonia.Controls;
using ReactiveUI;
using Avalonia;
using Material.Icons;
using Avalonia.Layout;
using Material.Styles.Themes;
using Avalonia.Controls.Primitives;
using Avalonia.Media.Transformation;

namespace Talneto.ControlX.UIClient.Views.Controls;

public partial class GroupItemList : UserControl
{
    /// <summary>
    /// Values come from the primary constructor and are never reassigned. Null is not rejected.
    /// </summary>
    public class GroupItemListItem(Control control, IViewFor viewFor, object content)
    {
        public Control Control { get; } = control;
        public IViewFor ViewFor { get; } = viewFor;
        public object Content { get; } = content;
    }


}
