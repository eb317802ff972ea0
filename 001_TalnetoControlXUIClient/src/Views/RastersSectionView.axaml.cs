using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class RastersSectionView : UserControl
{
    public RastersSectionView()
    {
        InitializeComponent();
    }
}
