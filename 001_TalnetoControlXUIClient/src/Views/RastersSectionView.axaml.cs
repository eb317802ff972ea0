/*
 * Code-behind of the rasters section; it only loads the markup.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views.Sections;

public partial class RastersSectionView : UserControl
{
    public RastersSectionView()
    {
        InitializeComponent();
    }
}
