using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class SchedulerSectionView : UserControl
{
    public SchedulerSectionView()
    {
        InitializeComponent();
    }
}
