using Avalonia.Media;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// One channel of the shown universe: its 1-based address, its value as text in the chosen format
/// and, when colourised, the colour of the lamp pixel it belongs to.
/// </summary>
public partial class UniverseBufferItem(int address) : ViewModelBase
{
    [Reactive] private string _value = string.Empty;
    [Reactive] private IBrush _background = Brushes.Transparent;
    [Reactive] private IBrush _foreground = Brushes.Black;

    public int Address { get; } = address;
}

/// <summary>
/// The cells of the shown universe, one per channel.
/// </summary>
public class UniverseBuffer
{
    public IReadOnlyList<UniverseBufferItem> Items { get; } =
        Enumerable.Range(1, UniverseViewModel.UniverseSize).Select(address => new UniverseBufferItem(address)).ToList();
}
