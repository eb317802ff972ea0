namespace Talneto.ControlX.UIClient.Services;

/// <summary>
/// Keeps the notifications currently shown, by key.
/// </summary>
public interface INotificationService
{
    IReadOnlyDictionary<string, Notification> ActiveNotifications { get; }
}

/// <summary>
/// A notification shown to the user.
/// </summary>
public class Notification
{
}
