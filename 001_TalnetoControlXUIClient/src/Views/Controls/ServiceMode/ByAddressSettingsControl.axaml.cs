using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public class ByAddressSettingsControl : UserControl
{
    public ByAddressSettingsControl()
    {
        this.InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.0.4.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }
    }
}
