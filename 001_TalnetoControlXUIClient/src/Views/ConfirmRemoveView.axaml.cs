/*
 * Avalonia user control whose constructor only loads its markup-declared layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views;

public partial class ConfirmRemoveView : UserControl
{
    public ConfirmRemoveView()
    {
        InitializeComponent();
    }
}
