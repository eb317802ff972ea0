using Avalonia.Controls;
using Avalonia.Styling;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.ViewModels;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;
using System.Reactive;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;


namespace Talneto.ControlX.UIClient.Views;

public partial class MainServiceView : ReactiveUserControl<MainServiceViewModel>
{
    private const int SideMenuThreshold = 1000;
    private LayoutManagerCoreViewModel _layoutSetting;
    public MainServiceView()
    {
        InitializeComponent();
        _layoutSetting = LayoutManager.LayoutManagerCoreViewModel.Instance;
        this.WhenActivated(d =>
        {
            // The subscription is disposed on deactivation, which also removes the SizeChanged
            // handler. A burst of resizes yields only the last size after a 300-microsecond pause.
            Observable.FromEventPattern<EventHandler<SizeChangedEventArgs>, SizeChangedEventArgs>(
                    a => this.SizeChanged += a,
                    a => this.SizeChanged -= a)
                .Throttle(TimeSpan.FromMicroseconds(300))
                .ObserveOn(RxSchedulers.MainThreadScheduler)
                .Do(s =>
                {
                    // Throttle emits on a timer thread, so the ObserveOn above keeps this control
                    // update on the UI thread.
                    UpdateOpener(s.EventArgs);
                })
                .Subscribe().DisposeWith(d);
        });
    }

    private void UpdateOpener(SizeChangedEventArgs args)
    {
        // Exactly 1000 counts as wide: 999 checks the opener and 1000 unchecks it.
        SideOpener.IsChecked = args.NewSize.Width < SideMenuThreshold;
    }
}
