/*
 * Code-behind for an Avalonia user control; its constructor only loads the matching XAML layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class ListSelectionSetttingsControl : UserControl
{
    public ListSelectionSetttingsControl()
    {
        InitializeComponent();
    }
}
