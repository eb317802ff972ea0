#nullable disable
namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode
{
  /// <summary>
  /// The DataContext must be a RunningFireSettingsViewModel, because the XAML compiles its bindings
  /// against that type.
  /// </summary>
  public class RunningFireSettingsControl : global::Avalonia.Controls.UserControl
  {
    public RunningFireSettingsControl ()
    {
      // Skipping this load leaves the control empty.
      InitializeComponent (true);
    }

    /// <summary>
    /// Initialize the component.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode ("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [global::System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent (bool loadXaml = true)
    {
      if (loadXaml) {
        global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load (this);
      }
    }
  }
}
