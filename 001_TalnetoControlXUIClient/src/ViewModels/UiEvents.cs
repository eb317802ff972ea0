using System.Reactive.Linq;
using Avalonia.Threading;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// Service events arrive on MQTT threads; these deliver them on the UI thread. Disposing a
/// subscription detaches its handler.
/// </summary>
public static class UiEvents
{
    public static IDisposable OnUi<T>(this IObservable<T> source, Action<T> handler) =>
        source.ObserveOn(new AvaloniaSynchronizationContext()).Subscribe(handler);

    public static IDisposable OnUi<TArgs>(Action<EventHandler<TArgs>> add, Action<EventHandler<TArgs>> remove, Action<TArgs> handler) =>
        Observable.FromEventPattern(add, remove).Select(e => e.EventArgs).OnUi(handler);

    public static IDisposable OnUi(Action<EventHandler> add, Action<EventHandler> remove, Action handler) =>
        Observable.FromEventPattern(add, remove).OnUi(_ => handler());

    /// <summary>
    /// Off the UI thread, posts the call to it and returns true; on it, returns false so the
    /// caller goes on.
    /// </summary>
    public static bool PostedToUi(Action call)
    {
        if (Dispatcher.UIThread.CheckAccess())
            return false;
        Dispatcher.UIThread.Post(call);
        return true;
    }
}
