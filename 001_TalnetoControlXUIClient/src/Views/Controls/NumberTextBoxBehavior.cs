/*
 * Restricts a TextBox to integer input by intercepting typed text on the tunnelling pass and
 * taking over pasting. Each incoming fragment is optionally stripped of leading zeros and spliced
 * into the current text in place of the selection. It is accepted only if it parses, falls within
 * Minimum..Maximum and fits MaxLenght. Focus events select all text on entry and pad short text to
 * two characters on exit. OnAttached registers the four handlers and OnDetaching removes them.
 */
namespace Talneto.ControlX.UIClient.Views.Controls;

using System;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;

using Avalonia.Xaml.Interactivity;

public partial class NumberTextBoxBehavior : Behavior<TextBox>
{
    protected override void OnAttached()
    {
        base.OnAttached();
        // With no attached text box there is nothing to hook.
        if (AssociatedObject is null) return;
        // Tunnel routing runs this handler before the TextBox inserts the text, so marking the
        // event handled keeps the character from appearing.
        AssociatedObject.AddHandler(InputElement.TextInputEvent, InputHandler,
            RoutingStrategies.Tunnel);

        AssociatedObject.AddHandler(InputElement.LostFocusEvent, LostFocusHandler,
            RoutingStrategies.Bubble);

        AssociatedObject.AddHandler(InputElement.GotFocusEvent, GotFocusHandler,
            RoutingStrategies.Bubble);

        AssociatedObject.AddHandler(TextBox.PastingFromClipboardEvent, PastingFromClipboardHandler,
            RoutingStrategies.Bubble);
    }

    /// <summary>
    /// The clipboard is read asynchronously, so the text box's own paste is stopped before the
    /// await and the pasted text is put in place of the selection here once it passes the same
    /// checks as typed text.
    /// </summary>
    private async void PastingFromClipboardHandler(object? sender, RoutedEventArgs e)
    {
        if (AssociatedObject is null) return;
        var clipboard = TopLevel.GetTopLevel(AssociatedObject)?.Clipboard;
        if (clipboard != null)
        {
            e.Handled = true;
            var text = await clipboard.TryGetTextAsync();
            if (text != null)
            {
                // Validation runs on the stripped fragment, while the assignment below inserts the
                // clipboard text as read.
                var removedZero = RemoveLeadingZero(text, AssociatedObject);
                if (IsValid(removedZero, AssociatedObject))
                    AssociatedObject.SelectedText = text;
            }
        }
    }

    private void GotFocusHandler(object? sender, RoutedEventArgs e)
    {
        if (IsSelectOnGotFocus)
            AssociatedObject?.SelectAll();
    }

    private void LostFocusHandler(object? sender, RoutedEventArgs e)
    {
        var textBox = AssociatedObject;
        if (textBox is null)
            return;

        // Empty text first becomes "0" and then, being one character, "00"; a single digit such as
        // "5" becomes "05".
        if (string.IsNullOrEmpty(textBox.Text))
            textBox.Text = "0";
        if (textBox.Text.Length == 1)
            textBox.Text = textBox.Text.Insert(0, "0");
    }

    private void InputHandler(object? sender, TextInputEventArgs e)
    {
        if (e.Text is null)
            return;

        // Handled is set exactly when the fragment fails validation, which cancels the insertion.
        var removedZero = RemoveLeadingZero(e.Text, AssociatedObject);
        e.Handled = !IsValid(removedZero, AssociatedObject);
    }

    private string RemoveLeadingZero(string text, TextBox? textBox)
    {
        // Otherwise leading zeros are dropped from the fragment while keeping at least one
        // character: "007" becomes "7" and "0" stays "0".
        if (IsLeadingZeroAllow) return text;

        while (text.Length > 1 && text.StartsWith('0'))
        {
            text = text[1..^0];
        }

        // If the spliced result would still start with zero, the box's own leading zero is removed
        // from its Text, or else the fragment's first zero is dropped. For example, box "5" with
        // the caret at 0 and typed "0" leaves an empty fragment, which IsValid rejects.
        if (SimulateNextText(text, textBox).StartsWith('0') && textBox is not null)
        {
            if (textBox.Text?.Length > 0)
            {
                if (textBox.Text.StartsWith('0'))
                    textBox.Text = textBox.Text[1..^0];
                else if (text.StartsWith('0'))
                    text = text[1..^0];
            }
        }

        return text;
    }

    /// <summary>
    /// The fragment alone must parse as an Int32, so non-digit keys fail here; the spliced result
    /// must then parse within range and be no longer than MaxLenght. With the defaults, box "9"
    /// plus "9" gives "99" and passes, while a third "9" gives "999", which is out of range and too
    /// long.
    /// </summary>
    private bool IsValid(string text, TextBox? textBox)
    {
        bool isInt = Int32.TryParse(text, out Int32 number);
        string nextText = SimulateNextText(text, textBox);
        bool inRange = IsInRange(nextText);

        return isInt && inRange && nextText.Length <= MaxLenght;
    }

    /// <summary>
    /// Builds the text that would result from replacing the selection with the fragment, ordering
    /// the ends with Min and Max because they may come either way round; Text "12", selection 0..1
    /// and fragment "5" give "52".
    /// </summary>
    private static string SimulateNextText(string text, TextBox? tb)
    {
        var selectionStart = Math.Min(tb.SelectionStart, tb.SelectionEnd);
        var selectionEnd = Math.Max(tb.SelectionStart, tb.SelectionEnd);

        // When Text is null, both slices are null and the result is just the fragment.
        var nextText = tb.Text?[..selectionStart];
        nextText += text;
        nextText += tb.Text?[selectionEnd..];

        return nextText;
    }

    private bool IsInRange(string text)
    {
        // Unparseable text, including an empty result, counts as out of range.
        bool isInt = Int32.TryParse(text, out Int32 number);
        return isInt && number >= Minimum && number <= Maximum;
    }

    protected override void OnDetaching()
    {
        // Removes the four handlers added in OnAttached so the detached box is no longer filtered.
        AssociatedObject?.RemoveHandler(InputElement.TextInputEvent, InputHandler);
        AssociatedObject?.RemoveHandler(InputElement.LostFocusEvent, LostFocusHandler);
        AssociatedObject?.RemoveHandler(InputElement.GotFocusEvent, GotFocusHandler);
        AssociatedObject?.RemoveHandler(TextBox.PastingFromClipboardEvent, PastingFromClipboardHandler);
        base.OnDetaching();
    }
}
