/*
 * Generic base for service-mode user controls that exposes a styled bool, DataControlLoaded, which
 * turns true once the control loads and false again when it leaves the visual tree.
 */
using Avalonia;
using Avalonia.Interactivity;
using ReactiveUI.Avalonia;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public class BaseServiceModeDataControl<TViewModel>
    : ReactiveUserControl<TViewModel>
    where TViewModel : class
{
    public static readonly StyledProperty<bool> DataControlLoadedProperty =
        AvaloniaProperty.Register<BaseServiceModeDataControl<TViewModel>, bool>(nameof(DataControlLoaded), defaultValue: false);

    public bool DataControlLoaded
    {
        get => GetValue(DataControlLoadedProperty);
        set => SetValue(DataControlLoadedProperty, value);
    }

    public BaseServiceModeDataControl()
    {
        DataControlLoaded = false;
    }


    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Set after the base call, so it flips only once the base load handling has finished.
        DataControlLoaded = true;
    }


    protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e)
    {
        // Cleared before the base detach runs, so the reset happens while the control is still
        // attached.
        DataControlLoaded = false;
        base.OnDetachedFromVisualTree(e);
    }
}
