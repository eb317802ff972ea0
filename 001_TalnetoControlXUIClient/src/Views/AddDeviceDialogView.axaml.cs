/*
 * Avalonia user control whose constructor builds its layout from markup through
 * InitializeComponent.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class AddDeviceDialogView : UserControl
{
    public AddDeviceDialogView()
    {
        InitializeComponent();
    }
}
