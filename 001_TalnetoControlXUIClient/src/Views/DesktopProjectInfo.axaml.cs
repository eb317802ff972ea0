/*
 * Avalonia user control whose constructor only loads its companion markup layout.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace Talneto.ControlX.UIClient.Views;

public partial class DesktopProjectInfo : UserControl
{
  public DesktopProjectInfo()
  {
    InitializeComponent();
  }
}
