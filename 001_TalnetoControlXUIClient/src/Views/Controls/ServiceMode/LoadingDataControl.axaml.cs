/*
 * Avalonia user control code-behind whose constructor just loads its XAML-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class LoadingDataControl : UserControl
{
    public LoadingDataControl()
    {
        InitializeComponent();
    }
}
