/*
 * Avalonia user control whose constructor loads its markup through the generated
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class DashboardView : UserControl
{
    public DashboardView()
    {
        InitializeComponent(true);
    }
}
