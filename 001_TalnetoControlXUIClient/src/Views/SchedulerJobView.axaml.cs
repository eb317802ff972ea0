/*
 * Avalonia view for a scheduler job whose layout loads on construction; on each activation,
 * keyboard focus moves to the name box.
 */
using Avalonia.Controls;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views.Converters;
using ReactiveUI.Avalonia;
using ReactiveUI;

namespace Talneto.ControlX.UIClient.Views;

public partial class SchedulerJobView : ReactiveUserControl<SchedulerJobViewModel>
{
    public SchedulerJobView()
    {
        InitializeComponent();

        // Focus is set here rather than in the constructor so it happens once the view is active.
        this.WhenActivated((Action<IDisposable> disposables) =>
        {
            NameBox.Focus();
        });
    }
}
