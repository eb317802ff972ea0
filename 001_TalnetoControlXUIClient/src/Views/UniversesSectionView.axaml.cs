/*
 * Avalonia user control code-behind whose constructor loads the control's XAML-defined layout.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class UniversesSectionView : UserControl
{
    public UniversesSectionView()
    {
        InitializeComponent();
    }
}
