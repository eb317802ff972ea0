using Avalonia.Threading;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.ServiceDto;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// One row of the history. A new entry is marked (IsRecent) until a while after the view has
/// shown it (IsStarted).
/// </summary>
public partial class HistoryMessageViewModel : ViewModelBase
{
    /// <summary>
    /// How long a new entry stays marked once it has been on screen.
    /// </summary>
    private static readonly TimeSpan RecentTime = TimeSpan.FromSeconds(10);

    private bool _isStarted;

    [Reactive] private bool _isRecent;

    public HistoryMessageViewModel(HistoryMessageDto message, bool isRecent)
    {
        Dto = message;
        IsRecent = isRecent;
    }

    public HistoryMessageDto Dto { get; }

    public string Time => Dto.Time.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

    public string Source => Dto.Source;

    public string Type => Dto.Type;

    public string Message => Dto.Message;

    public bool IsWarning => string.Equals(Dto.Type, "Warning", StringComparison.OrdinalIgnoreCase);

    public bool IsError => string.Equals(Dto.Type, "Error", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Set by the view when the row is on screen; the mark goes after <see cref="RecentTime"/>.
    /// </summary>
    public bool IsStarted
    {
        get => _isStarted;
        set
        {
            if (_isStarted || !value)
                return;
            _isStarted = true;
            DispatcherTimer.RunOnce(() => IsRecent = false, RecentTime);
        }
    }

    /// <summary>
    /// Entries carry no id; two entries are the same when all their fields are.
    /// </summary>
    public bool IsSameAs(HistoryMessageDto other) =>
        Dto.Time == other.Time && Dto.Source == other.Source && Dto.Type == other.Type && Dto.Message == other.Message;
}
