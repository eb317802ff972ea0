/*
 * Code-behind of the login view; it only loads the markup.
 */
using Avalonia.Controls;

namespace Talneto.ControlX.UIClient.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }
}
