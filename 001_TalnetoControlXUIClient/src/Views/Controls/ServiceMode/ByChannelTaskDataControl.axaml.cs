using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Media;
using Talneto.ControlX.Data.ArtNet;
using Talneto.ControlX.Data.Dmx;
using Talneto.ControlX.Data.DMX;
using Talneto.ControlX.Data.Entities;
using Talneto.ControlX.Data.Executer;
using Talneto.ControlX.Data.Utility.Ui;
using Talneto.ControlX.Localization;
using Talneto.ControlX.UIClient.Utility;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;
using Material.Icons.Avalonia;
using ReactiveUI;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class ByChannelTaskDataControl : BaseServiceModeDataControl<ByChannelTask>
{
    public ByChannelTaskDataControl()
    {
        // Loads the markup: Addresses fill a 16 × 32 grid (512 cells), shown only while
        // DataControlLoaded is true; otherwise the loading indicator shows.
        InitializeComponent();
    }
}
