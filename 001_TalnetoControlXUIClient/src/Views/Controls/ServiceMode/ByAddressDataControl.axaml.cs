using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

/// <summary>
/// The 512 addresses of the by-address and list-selection tasks as a grid to pick from; each cell
/// shows the echoed output value.
/// </summary>
public partial class ByAddressDataControl : BaseServiceModeDataControl<ByAddressTask>
{
    public ByAddressDataControl()
    {
        InitializeComponent();
    }
}
