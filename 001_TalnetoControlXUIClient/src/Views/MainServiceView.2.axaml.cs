using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Avalonia.VisualTree;
using DynamicData;
using DynamicData.Binding;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.Services;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.WorkManager.ViewModels;
using Talneto.ControlX.UIClient.WorkManager.ViewModels.PlayerTasks;
using Talneto.ControlX.UIClient.WorkManager.ViewModels.PlayerTasks.People;
using Talneto.ControlX.UIClient.WorkManager.Views;
using Material.Icons.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Avalonia;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Talneto.ControlX.UIClient.Views;

public partial class MainServiceView : ReactiveUserControl<MainServiceViewModel>
{

    /// <summary>
    /// Marks this parameterless constructor as the one for ActivatorUtilities to use when the view
    /// is created through dependency injection.
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public MainServiceView()
    {
        // Loads the AXAML markup, so named elements such as fict, SideOpener and
        // ServiceSectionPanel exist only after this call.
        InitializeComponent();
    }
}
