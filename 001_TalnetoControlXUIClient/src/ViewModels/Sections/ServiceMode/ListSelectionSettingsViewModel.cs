/*
 * A by-address task whose grid lets several addresses be picked by toggling. Toggle writes
 * Brightness or 0 into every picked address through the inherited SetSelected, which then calls
 * Universe.Update.
 */
using Avalonia.Controls;
using Avalonia.Media;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// List selection: several addresses are picked; toggling sets all of them to Brightness or 0.
/// </summary>
public partial class ListSelectionSettingsViewModel : ByAddressTask
{
    protected override string _headerKey => "ListSelectionTask";

    public override IBrush Brush => Brushes.Goldenrod;

    public override SelectionMode SelectionMode => SelectionMode.Multiple | SelectionMode.Toggle;

    public ListSelectionSettingsViewModel(ServiceModeUniverse serviceModeUniverse)
        : base(serviceModeUniverse)
    {
    }

    [ReactiveCommand]
    private void Toggle(bool isOn)
    {
        SetSelected(isOn ? Brightness : 0);
    }

    [ReactiveCommand]
    private void ClearSelection()
    {
        foreach (var address in Buffer)
        {
            // Only unpicks the cells; the frame keeps its values and nothing is sent.
            address.IsSelected = false;
        }
    }
}
