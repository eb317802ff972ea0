using Avalonia.Controls;
using Avalonia.Media;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// By address: the address picked in the grid is set to Brightness (on) or 0 (off); the other
/// addresses keep what was set before.
/// </summary>
public partial class ByAddressTask : ServiceTaskViewModel
{
    [Reactive] private int _brightness = 255;

    protected override string _headerKey => "ByAddressTask";

    public override IBrush Brush => Brushes.SteelBlue;

    /// <summary>How addresses are picked in the grid.</summary>
    public virtual SelectionMode SelectionMode => SelectionMode.Single;

    public ByAddressTask(ServiceModeUniverse serviceModeUniverse)
        : base(serviceModeUniverse)
    {
    }

    [ReactiveCommand]
    private void ToggleOn()
    {
        SetSelected(Brightness);
    }

    [ReactiveCommand]
    private void ToggleOff()
    {
        SetSelected(0);
    }

    protected void SetSelected(int value)
    {
        foreach (var address in Buffer.Where(address => address.IsSelected))
        {
            Frame[address.Address - 1] = (byte)value;
        }

        Universe.Update();
    }
}
