/*
 * Avalonia user control whose constructor only loads its markup-defined layout through
 * InitializeComponent.
 */
#nullable disable
namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode
{
  public partial class RunningFireSettingsControl : global::Avalonia.Controls.UserControl
  {
    public RunningFireSettingsControl ()
    {
      InitializeComponent (true);
    }
  }
}
