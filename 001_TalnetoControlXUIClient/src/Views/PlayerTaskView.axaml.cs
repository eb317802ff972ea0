/*
 * Avalonia user control whose constructor loads the layout from its paired XAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views;

public partial class PlayerTaskView : UserControl
{
    /// <summary>
    /// Named child controls are usable only after InitializeComponent runs.
    /// </summary>
    public PlayerTaskView() => InitializeComponent();
}
