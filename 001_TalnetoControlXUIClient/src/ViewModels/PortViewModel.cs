using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// One port of a device: its 1-based number, the universe it sends (null for none) and that
/// universe as text while it is edited.
/// </summary>
public partial class PortViewModel : ViewModelBase
{
    [Reactive] public partial int Index { get; set; }
    [Reactive] public partial int? Uid { get; set; }
    [Reactive] public partial string EditUid { get; set; } = string.Empty;
}
