namespace Talneto.ControlX.UIClient.Service.Common.EventsArgs;

/// <summary>
/// NewItem is set for Add and Updated, OldItem for Removed; neither for Refresh.
/// </summary>
public class CollectionChangedEventArgs<T> : EventArgs
{
    public CollectionChangedReason Reason { get; set; }

    public T? NewItem { get; set; }

    public T? OldItem { get; set; }
}
