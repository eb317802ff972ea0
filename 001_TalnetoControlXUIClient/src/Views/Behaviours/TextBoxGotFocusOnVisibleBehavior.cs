using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using Avalonia.Xaml.Interactivity;

namespace Talneto.ControlX.UIClient.Views.Behaviours;

/// <summary>
/// Focuses the text box and selects its text when it becomes visible, so an edit starts right away.
/// </summary>
public class TextBoxGotFocusOnVisibleBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        AssociatedObject!.PropertyChanged += OnPropertyChanged;
    }

    protected override void OnDetaching()
    {
        AssociatedObject!.PropertyChanged -= OnPropertyChanged;
        base.OnDetaching();
    }

    private void OnPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // The box is effectively visible only after its parent shows it, so the focus waits a turn.
        if (e.Property == Visual.IsVisibleProperty && e.NewValue is true)
            Dispatcher.UIThread.Post(() =>
            {
                AssociatedObject?.Focus();
                AssociatedObject?.SelectAll();
            }, DispatcherPriority.Input);
    }
}
