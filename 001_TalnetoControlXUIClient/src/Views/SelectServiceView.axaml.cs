/*
 * Code-behind of the service picker view; it only loads the markup.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class SelectServiceView : UserControl
{
    public SelectServiceView()
    {
        InitializeComponent();
    }
}
