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
using Material.Icons.Avalonia;
using Microsoft.Extensions.DependencyInjection;
using ReactiveUI;
using ReactiveUI.Avalonia;
using Splat;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;

namespace Talneto.ControlX.UIClient.Views;

public partial class MainServiceView : ReactiveUserControl<MainServiceViewModel>
{

    /// <summary>
    /// Marks this parameterless constructor as the one for ActivatorUtilities to use when the view
    /// is created through dependency injection.
    /// デフォルトコンストラクタ
    /// </summary>
    [ActivatorUtilitiesConstructor]
    public MainServiceView()
    {
        // StaticResource in the markup is resolved while InitializeComponent loads it, so the
        // converters and templates built in code (the Baml piece and the builders) go into
        // Resources first.
        var services = new RootObjectServices(this);
        Resources["GetIconForSection"] = XamlClosure_15.Build_1(services);
        Resources["SectionVisibilityInSimpleMode"] = XamlClosure_15.Build_2(services);
        Resources["ServiceSectionItemTemplate"] = XamlClosure_15.Build_3(services);
        Resources["ShortServiceSectionItemTemplate"] = XamlClosure_15.Build_5(services);
        Resources["PlayerTaskTemplateContext"] = CreatePlayerTaskTemplate();
        Resources["GroupTasksTemplateContext"] = CreateGroupTemplate();
        Resources["LeftPanelWideTemplate"] = CreateServiceTemplate();

        // Loads the AXAML markup, so named elements such as fict, SideOpener and
        // ServiceSectionPanel exist only after this call.
        // Loads the AXAML layout; the panel's content comes from the DataTemplate keyed to
        // MainServiceViewModel.
        InitializeComponent();
        _layoutSetting = LayoutManager.LayoutManagerCoreViewModel.Instance;
        this.WhenActivated(disposables =>
        {
            var d = new CompositeDisposable();
            disposables(d);
            // The view is activated after its first layout, so that size is applied here.
            SideOpener.IsChecked = Bounds.Width < SideMenuThreshold;
            // The subscription is disposed on deactivation, which also removes the SizeChanged
            // handler. A burst of resizes yields only the last size after a 300-microsecond pause.
            Observable.FromEventPattern<EventHandler<SizeChangedEventArgs>, SizeChangedEventArgs>(
                    a => this.SizeChanged += a,
                    a => this.SizeChanged -= a)
                .Throttle(TimeSpan.FromMicroseconds(300))
                .ObserveOn(new AvaloniaSynchronizationContext())
                .Do(s =>
                {
                    // Throttle emits on a timer thread, so the ObserveOn above keeps this control
                    // update on the UI thread.
                    UpdateOpener(s.EventArgs);
                })
                .Subscribe().DisposeWith(d);
        });
    }

    /// <summary>
    /// The services the Baml piece's builders ask their provider for: the root view, through
    /// which they find the view's resources and name scope.
    /// </summary>
    private sealed class RootObjectServices(MainServiceView view) : IServiceProvider, IRootObjectProvider
    {
        public object RootObject => view;

        public object IntermediateRootObject => view;

        public object? GetService(Type serviceType) => serviceType == typeof(IRootObjectProvider) ? this : null;
    }
}
