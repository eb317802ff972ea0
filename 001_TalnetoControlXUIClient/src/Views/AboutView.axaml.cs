/*
 * Avalonia view code-behind that focuses its fakeFocus TextBox once loaded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Talneto.ControlX.UIClient.Views
{
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }

        protected override void OnLoaded(RoutedEventArgs e)
        {
            base.OnLoaded(e);

            // Runs after base loading; if no TextBox by that name exists, the lookup yields null
            // and no focus happens.
            this.FindControl<TextBox>("fakeFocus")?.Focus();
        }
    }
}
