/*
 * Avalonia view code-behind that only loads its XAML-defined layout.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class MobileDashboardView : UserControl
{
    public MobileDashboardView()
    {
        InitializeComponent();
    }
}
