/*
 * Redraws the ReceivedData element on the UI thread whenever an OverflowTask data context reports
 * a change to its Bitmap property.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Markup.Xaml;
using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;
using ReactiveUI;
using System;
using System.Reactive.Concurrency;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class OverflowDataControl : BaseServiceModeDataControl<OverflowTask>
{
    public OverflowDataControl()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);

        // A null or non-OverflowTask context attaches no handler.
        if (DataContext is OverflowTask task)
        {
            task.PropertyChanged += (_, args) =>
            {
                // Changes to any other property are ignored.
                if (args.PropertyName == "Bitmap")
                {
                    // Post queues the redraw on the UI thread, whichever thread raises
                    // PropertyChanged.
                    Dispatcher.UIThread.Post(() =>
                    {
                        ReceivedData.InvalidateVisual();
                    });
                }
            };
        }
    }
}
