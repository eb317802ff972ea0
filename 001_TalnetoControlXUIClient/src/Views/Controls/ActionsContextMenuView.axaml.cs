/*
 * Defines a user control whose constructor builds its content from the paired markup file.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views.Controls;

public partial class ActionsContextMenuView : UserControl
{
    public ActionsContextMenuView()
    {
        InitializeComponent();
    }
}
