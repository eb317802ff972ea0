using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Xaml.Interactivity;

namespace Talneto.ControlX.UIClient.Views.Behaviours;

/// <summary>
/// Lets a text box take only digits whose number stays within <see cref="Minimum"/> and
/// <see cref="Maximum"/>; a number below the minimum is taken while more digits can still bring
/// it into the range, so every value in the range can be typed digit by digit.
/// </summary>
public class NumberOnlyTextBoxBehavior : Behavior<TextBox>
{
    public static readonly StyledProperty<decimal> MinimumProperty =
        AvaloniaProperty.Register<NumberOnlyTextBoxBehavior, decimal>(nameof(Minimum));

    public static readonly StyledProperty<decimal> MaximumProperty =
        AvaloniaProperty.Register<NumberOnlyTextBoxBehavior, decimal>(nameof(Maximum), decimal.MaxValue);

    public decimal Minimum
    {
        get => GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }

    public decimal Maximum
    {
        get => GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }

    protected override void OnAttached()
    {
        base.OnAttached();
        // Tunnel routing runs before the text box inserts the text, so Handled blocks the input.
        AssociatedObject?.AddHandler(InputElement.TextInputEvent, InputHandler, RoutingStrategies.Tunnel);
        AssociatedObject?.AddHandler(TextBox.PastingFromClipboardEvent, PastingHandler);
    }

    protected override void OnDetaching()
    {
        AssociatedObject?.RemoveHandler(InputElement.TextInputEvent, InputHandler);
        AssociatedObject?.RemoveHandler(TextBox.PastingFromClipboardEvent, PastingHandler);
        base.OnDetaching();
    }

    private void InputHandler(object? sender, TextInputEventArgs e)
    {
        if (e.Text is not null && AssociatedObject is { } textBox)
            e.Handled = !IsAllowed(NextText(textBox, e.Text));
    }

    /// <summary>
    /// The clipboard is read asynchronously, so the text box's own paste is stopped and the
    /// clipboard text is put in place of the selection here once it passes the same check.
    /// </summary>
    private async void PastingHandler(object? sender, RoutedEventArgs e)
    {
        if (AssociatedObject is not { } textBox)
            return;
        e.Handled = true;
        var clipboard = TopLevel.GetTopLevel(textBox)?.Clipboard;
        var text = clipboard is null ? null : await clipboard.TryGetTextAsync();
        if (!string.IsNullOrEmpty(text) && IsAllowed(NextText(textBox, text)))
            textBox.SelectedText = text;
    }

    /// <summary>The text as it would read once the input replaces the selection.</summary>
    private static string NextText(TextBox textBox, string input)
    {
        var text = textBox.Text ?? string.Empty;
        var start = Math.Min(textBox.SelectionStart, textBox.SelectionEnd);
        var end = Math.Max(textBox.SelectionStart, textBox.SelectionEnd);
        return text[..start] + input + text[end..];
    }

    private bool IsAllowed(string text)
    {
        if (!text.All(char.IsAsciiDigit) || !decimal.TryParse(text, out var low))
            return false;
        // low..high holds every number that the text can become with as many more digits.
        for (var high = low; low <= Maximum; low *= 10, high = high * 10 + 9)
        {
            if (high >= Minimum)
                return true;
        }
        return false;
    }
}
