using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

/// <summary>
/// Edits RangeStart / RangeLenght of the service-mode task it inherits as DataContext.
/// </summary>
public partial class RangeControl : UserControl
{
    public RangeControl()
    {
        InitializeComponent();
    }
}
