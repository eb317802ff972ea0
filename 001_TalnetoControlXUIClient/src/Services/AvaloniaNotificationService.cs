/*
 * Keeps active notifications in a thread-safe dictionary keyed by string.
 */
using System.Collections.Concurrent;
using Avalonia.Threading;


namespace Talneto.ControlX.UIClient.Services;

public partial class AvaloniaNotificationService : INotificationService
{
    private readonly ConcurrentDictionary<string, Notification> _activeNotifications = new();

    /// <summary>
    /// The same dictionary seen read-only, so later changes show through.
    /// </summary>
    public IReadOnlyDictionary<string, Notification> ActiveNotifications => _activeNotifications;

}
