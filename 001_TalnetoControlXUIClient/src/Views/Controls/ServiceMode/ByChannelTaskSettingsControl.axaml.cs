/*
 * Avalonia user control that only loads its markup-defined layout when constructed, adding no
 * behavior.
 */
using Avalonia.Controls;
using Avalonia.Controls.Primitives;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class ByChannelTaskSettingsControl : UserControl
{
    public ByChannelTaskSettingsControl()
    {
        InitializeComponent();
    }
}
