using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views.Sections;

/// <summary>
/// The service-mode section: target universes and the tasks, each with its settings and data control.
/// </summary>
public partial class ServiceModeSectionView : UserControl
{
    public ServiceModeSectionView()
    {
        InitializeComponent();
    }
}
