/*
 * Declares a styled property that switches leading-zero stripping in the behavior's typing and
 * paste handling on or off.
 */
namespace Talneto.ControlX.UIClient.Views.Controls;

using System;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Xaml.Interactivity;

public partial class NumberTextBoxBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Defaults to true, which makes RemoveLeadingZero return the fragment untouched.
    /// </summary>
    public static readonly StyledProperty<bool> IsLeadingZeroAllowProperty =
        AvaloniaProperty.Register<NumberTextBoxBehavior, Boolean>(
            nameof(IsLeadingZeroAllow), true);

    public bool IsLeadingZeroAllow
    {
        get => GetValue(IsLeadingZeroAllowProperty);
        set => SetValue(IsLeadingZeroAllowProperty, value);
    }
}
