/*
 * Avalonia user control whose constructor only loads its paired markup layout.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class OverflowSettingsControl : UserControl
{
    public OverflowSettingsControl()
    {
        InitializeComponent();
    }
}
