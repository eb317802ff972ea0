using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The controller's message history, newest first. The entries of the first full history are
/// old; entries that come after it (in a later full history or on its own) are new: marked as
/// recent and counted while the section is closed. Service events arrive on MQTT threads and are
/// applied on the UI thread.
/// </summary>
public class HistoryManagerViewModel : ServiceSection
{
    private readonly CompositeDisposable _subscriptions = new();
    private bool _isLoaded;

    protected override string _headerKey { get; set; } = "History";

    public ObservableCollection<HistoryMessageViewModel> HistoryMessages { get; } = new();

    public HistoryManagerViewModel(ControlXService service)
    {
        UiEvents.OnUi<List<HistoryMessageDto>>(h => service.HistoryMessagesChanged += h, h => service.HistoryMessagesChanged -= h,
            OnHistoryMessages).DisposeWith(_subscriptions);
        UiEvents.OnUi<HistoryMessageDto>(h => service.HistoryLastMessageReceived += h, h => service.HistoryLastMessageReceived -= h,
            message => Add(message, _isLoaded)).DisposeWith(_subscriptions);

        // A history that arrived while the service started is read after subscribing; reading it
        // twice adds nothing.
        if (service.HistoryMessages.Count > 0)
            OnHistoryMessages(service.HistoryMessages);
    }

    public override void Deactivate()
    {
        base.Deactivate();
        _subscriptions.Dispose();
    }

    /// <summary>
    /// The full history replaces the list: entries it no longer holds go, the ones it adds come in.
    /// </summary>
    private void OnHistoryMessages(List<HistoryMessageDto> messages)
    {
        for (var i = HistoryMessages.Count - 1; i >= 0; i--)
            if (!messages.Any(HistoryMessages[i].IsSameAs))
                HistoryMessages.RemoveAt(i);
        foreach (var message in messages)
            Add(message, _isLoaded);
        _isLoaded = true;
    }

    private void Add(HistoryMessageDto message, bool isRecent)
    {
        if (HistoryMessages.Any(m => m.IsSameAs(message)))
            return;
        // Newest first, also when an entry comes before the older ones of the full history.
        var index = HistoryMessages.TakeWhile(m => m.Dto.Time > message.Time).Count();
        HistoryMessages.Insert(index, new HistoryMessageViewModel(message, isRecent));
        if (isRecent && !IsActive)
            NotifyCount++;
    }
}
