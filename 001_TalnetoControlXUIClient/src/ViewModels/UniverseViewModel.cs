namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// A universe in the universes list: its id and how many of its addresses the project's lamps use.
/// </summary>
public class UniverseViewModel(int id, int usedAddresses) : ViewModelBase
{
    /// <summary>
    /// Channels in one DMX universe.
    /// </summary>
    public const int UniverseSize = 512;

    public int Id { get; } = id;

    public int UsedAddresses { get; } = usedAddresses;

    public int MaxAddresses => UniverseSize;

    public bool IsEnabled => true;
}
