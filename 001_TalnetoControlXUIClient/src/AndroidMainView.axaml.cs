/*
 * Avalonia user control that builds its visual tree from the paired markup when constructed.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Talneto.ControlX.UIClient;

public partial class AndroidMainView : UserControl
{
    public AndroidMainView()
    {
        InitializeComponent();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
        
    }
}
