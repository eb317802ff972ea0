using Material.Styles.Controls;

namespace Talneto.ControlX.UIClient.Snackbar;

/// <summary>
/// Shows short messages in the window's SnackbarHost named <see cref="MainSnackbarHost"/>.
/// </summary>
public class SnackbarService
{
    public const string MainSnackbarHost = "MainSnackbarHost";

    /// <summary>
    /// Safe from any thread; nothing shows while no host of that name is in the window.
    /// </summary>
    public void Post(string message) => SnackbarHost.Post(message, MainSnackbarHost);
}
