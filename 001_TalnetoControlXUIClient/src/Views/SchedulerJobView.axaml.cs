using Avalonia.Controls;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views.Converters;
using ReactiveUI.Avalonia;

namespace Talneto.ControlX.UIClient.Views;

public partial class SchedulerJobView : ReactiveUserControl<SchedulerJobViewModel>
{
    public SchedulerJobView()
    {
        InitializeComponent();

        WhenActivated(disposables =>
        {
            // Focus is requested on activation, once the view is attached and can take it.
            NameBox.Focus();
        });
    }
}
