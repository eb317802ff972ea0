/*
 * Sets the side-menu opener toggle from the new width carried by size-change arguments.
 */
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
    private void UpdateOpener(SizeChangedEventArgs args)
    {
        // Strictly less than: a width of 999 checks the opener, while 1000 unchecks it; each call
        // overwrites any state the user set on the toggle.
        SideOpener.IsChecked = args.NewSize.Width < SideMenuThreshold;
    }
}
