// Stand-in for Material.Avalonia (assembly Material.Styles), written from this project's callers; Material.Avalonia is not served on NuGet.
using System.Windows.Input;

namespace Material.Styles.Models;

/// <summary>One message shown by a SnackbarHost: its content, how long it stays, and an optional action button.</summary>
public class SnackbarModel
{
    public SnackbarModel(object content, TimeSpan? duration = null)
    {
        Content = content;
        Duration = duration ?? TimeSpan.FromSeconds(3);
    }

    /// <summary>The message (a string is shown as text).</summary>
    public object Content { get; set; }

    /// <summary>How long the message stays; TimeSpan.Zero or less keeps it until it is pushed out by newer ones.</summary>
    public TimeSpan Duration { get; set; }

    public object? ButtonContent { get; set; }

    public ICommand? ButtonCommand { get; set; }

    /// <summary>Same as ButtonContent (the name SnackbarHostTheme.axaml binds).</summary>
    public object? ActionButtonContent
    {
        get => ButtonContent;
        set => ButtonContent = value;
    }

    /// <summary>Same as ButtonCommand (the name SnackbarHostTheme.axaml binds).</summary>
    public ICommand? ActionButtonCommand
    {
        get => ButtonCommand;
        set => ButtonCommand = value;
    }
}
