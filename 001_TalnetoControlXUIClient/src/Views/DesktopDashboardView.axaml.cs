/*
 * Avalonia user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class DesktopDashboardView : UserControl
{
    public DesktopDashboardView()
    {
        InitializeComponent();
    }
}
