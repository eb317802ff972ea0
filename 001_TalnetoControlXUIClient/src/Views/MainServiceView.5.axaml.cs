using Avalonia.Controls;
using ReactiveUI.Avalonia;

using Talneto.ControlX.UIClient.Executor;
using Talneto.ControlX.UIClient.ViewModels;

using Microsoft.Extensions.Logging;

namespace Talneto.ControlX.UIClient.Views;

public partial class MainServiceView : ReactiveUserControl<MainServiceViewModel>
{
    /// <summary>
    /// デフォルトコンストラクタ
    /// </summary>
    public MainServiceView()
    {
        // Loads the AXAML layout; the panel's content comes from the DataTemplate keyed to
        // MainServiceViewModel.
        InitializeComponent();
    }
}
