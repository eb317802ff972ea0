/*
 * Code-behind of the trigger actions view; it only loads the markup.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class TriggerActionsView : UserControl
{
    public TriggerActionsView()
    {
        InitializeComponent();
    }
}
