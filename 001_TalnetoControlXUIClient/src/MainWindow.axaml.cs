using Avalonia;
using Avalonia.Controls;
using Talneto.ControlX.UIClient.LayoutManager;

namespace Talneto.ControlX.UIClient;

/// <summary>
/// The desktop window around MainView. Its size, position and maximized state come from the
/// layout manager when it opens and go back to it whenever they change.
/// </summary>
public partial class MainWindow : Window
{
    private readonly LayoutManagerCoreViewModel _layout = LayoutManagerCoreViewModel.Instance;

    // The platform reports its own first size while the window is built; changes are kept only
    // once the window has opened with the stored placement.
    private bool _isOpened;

    public MainWindow()
    {
        InitializeComponent();

        Width = _layout.Size.Width;
        Height = _layout.Size.Height;
        Position = _layout.Location;
        WindowStartupLocation = WindowStartupLocation.Manual;
        WindowState = _layout.IsMaximized ? WindowState.Maximized : WindowState.Normal;

        PositionChanged += (_, e) =>
        {
            if (_isOpened && WindowState == WindowState.Normal)
                _layout.Location = e.Point;
        };
    }

    protected override void OnOpened(EventArgs e)
    {
        base.OnOpened(e);
        _isOpened = true;
    }

    protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        base.OnPropertyChanged(change);

        if (!_isOpened)
            return;
        if (change.Property == WindowStateProperty)
            _layout.IsMaximized = WindowState == WindowState.Maximized;
        // Only the normal (restored) size is kept, so a maximized window reopens at its old size.
        else if (change.Property == ClientSizeProperty && WindowState == WindowState.Normal)
            _layout.Size = ClientSize;
    }
}
