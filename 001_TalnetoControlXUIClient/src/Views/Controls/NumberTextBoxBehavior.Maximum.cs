/*
 * Declares the styled property giving the largest number the resulting text may parse to.
 */
namespace Talneto.ControlX.UIClient.Views.Controls;

using System;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Xaml.Interactivity;

public partial class NumberTextBoxBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Default 99; IsInRange checks the whole simulated text against it inclusively.
    /// </summary>
    public static readonly StyledProperty<int> MaximumProperty =
        AvaloniaProperty.Register<NumberTextBoxBehavior, Int32>(
            nameof(Maximum), 99);

    public int Maximum
    {
        get => GetValue(MaximumProperty);
        set => SetValue(MaximumProperty, value);
    }
}
