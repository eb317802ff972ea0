/*
 * Declares the styled property capping the length of the text that a keystroke or paste may
 * produce.
 */
namespace Talneto.ControlX.UIClient.Views.Controls;

using System;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Xaml.Interactivity;

public partial class NumberTextBoxBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Default 2, matching the two-digit default Maximum of 99.
    /// </summary>
    public static readonly StyledProperty<int> MaxLenghtProperty =
        AvaloniaProperty.Register<NumberTextBoxBehavior, Int32>(
            nameof(MaxLenght), 2);

    public int MaxLenght
    {
        get => GetValue(MaxLenghtProperty);
        set => SetValue(MaxLenghtProperty, value);
    }
}
