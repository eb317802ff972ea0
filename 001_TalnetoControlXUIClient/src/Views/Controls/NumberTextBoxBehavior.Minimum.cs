/*
 * Declares the styled property giving the smallest number the resulting text may parse to.
 */
namespace Talneto.ControlX.UIClient.Views.Controls;

using System;

using Avalonia;
using Avalonia.Controls;

using Avalonia.Xaml.Interactivity;

public partial class NumberTextBoxBehavior : Behavior<TextBox>
{
    /// <summary>
    /// Default 0, inclusive, so any result parsing to a negative number is rejected.
    /// </summary>
    public static readonly StyledProperty<int> MinimumProperty =
        AvaloniaProperty.Register<NumberTextBoxBehavior, Int32>(
            nameof(Minimum), 0);

    public int Minimum
    {
        get => GetValue(MinimumProperty);
        set => SetValue(MinimumProperty, value);
    }
}
