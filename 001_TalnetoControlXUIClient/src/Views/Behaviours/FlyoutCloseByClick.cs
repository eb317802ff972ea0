using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;

namespace Talneto.ControlX.UIClient.Views.Behaviours;

/// <summary>
/// Closes the flyout when a button inside its content is clicked, while <see cref="IsActive"/>.
/// </summary>
public class FlyoutCloseByClick : Behavior<Flyout>
{
    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<FlyoutCloseByClick, bool>(nameof(IsActive));

    public bool IsActive
    {
        get => GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        // The content is set after the behaviour while the markup loads, so the handler goes on
        // when the flyout opens.
        AssociatedObject!.Opened += OnOpened;
        AssociatedObject.Closed += OnClosed;
    }

    protected override void OnDetaching()
    {
        AssociatedObject!.Opened -= OnOpened;
        AssociatedObject.Closed -= OnClosed;
        base.OnDetaching();
    }

    private void OnOpened(object? sender, EventArgs e) =>
        (AssociatedObject?.Content as Control)?.AddHandler(Button.ClickEvent, OnClick, RoutingStrategies.Bubble, true);

    private void OnClosed(object? sender, EventArgs e) =>
        (AssociatedObject?.Content as Control)?.RemoveHandler(Button.ClickEvent, OnClick);

    private void OnClick(object? sender, RoutedEventArgs e)
    {
        // Closing takes the content out of the flyout's tree, and with it the button's command; the
        // flyout closes after the click has run the command.
        if (IsActive)
            Dispatcher.UIThread.Post(() => AssociatedObject?.Hide());
    }
}
