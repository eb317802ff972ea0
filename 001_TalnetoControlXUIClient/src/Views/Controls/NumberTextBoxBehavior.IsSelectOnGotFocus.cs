/*
 * Declares a styled property that controls whether the text box selects all of its text when it
 * gains focus.
 */
namespace Talneto.ControlX.UIClient.Views.Controls;

using System;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Xaml.Interactivity;

public partial class NumberTextBoxBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Default true; GotFocusHandler reads it on every focus event.
    /// </summary>
    public static readonly StyledProperty<bool> IsSelectOnGotFocusProperty =
        AvaloniaProperty.Register<NumberTextBoxBehavior, Boolean>(
            nameof(IsSelectOnGotFocus), true);

    public bool IsSelectOnGotFocus
    {
        get => GetValue(IsSelectOnGotFocusProperty);
        set => SetValue(IsSelectOnGotFocusProperty, value);
    }
}
