/*
 * Code-behind of the scheduler section; it only loads the markup.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views.Sections;

public partial class SchedulerSectionView : UserControl
{
    public SchedulerSectionView()
    {
        InitializeComponent();
    }
}
