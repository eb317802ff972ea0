using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Talneto.ControlX.UIClient.Views.Controls.ServiceMode;

public partial class ByAddressSettingsControl : UserControl
{
    public ByAddressSettingsControl()
    {
        this.InitializeComponent();
    }
}
