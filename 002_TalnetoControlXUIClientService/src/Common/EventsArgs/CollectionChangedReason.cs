namespace Talneto.ControlX.UIClient.Service.Common.EventsArgs;

/// <summary>
/// What happened to a mirrored collection: one item added, updated or removed, or the whole
/// collection rebuilt (Refresh: read the collection again).
/// </summary>
public enum CollectionChangedReason
{
    None,
    Add,
    Updated,
    Removed,
    Refresh,
}
