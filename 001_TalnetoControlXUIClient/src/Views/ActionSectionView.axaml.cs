/*
 * Avalonia user control whose constructor builds its content from the paired AXAML markup.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views;

public partial class ActionSectionView : UserControl
{
    public ActionSectionView()
    {
        InitializeComponent();
    }
}
