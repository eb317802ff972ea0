/*
 * Specializes the generic service-mode data control for ByChannelTask items, adding only the
 * loading of its own markup.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;
using Material.Icons.Avalonia;
using ReactiveUI;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class ByChannelTaskDataControl : BaseServiceModeDataControl<ByChannelTask>
{
    public ByChannelTaskDataControl()
    {
        // Loads the paired markup, so controls named there cannot be used before this call.
        InitializeComponent();
    }
}
