using System.Collections.ObjectModel;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Service.Interfaces;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The list of controller services that send heartbeats; choosing one opens it.
/// </summary>
public partial class SelectServiceViewModel : ViewModelBase, IDisposable
{
    private readonly IClientService _clientService;
    private readonly Action<ControlXServiceDescriptor, ControlXService> _opened;
    private readonly IDisposable _subscription;

    public SelectServiceViewModel(IClientService clientService, Action<ControlXServiceDescriptor, ControlXService> opened)
    {
        _clientService = clientService;
        _opened = opened;
        Services = new ObservableCollection<ControlXServiceDescriptor>(clientService.AvailableServices);
        // The list changes on MQTT threads; the collection is changed on the UI thread.
        _subscription = UiEvents.OnUi<CollectionChangedEventArgs<ControlXServiceDescriptor>>(
            handler => clientService.AvailableServicesChanged += handler,
            handler => clientService.AvailableServicesChanged -= handler,
            OnServicesChanged);
    }

    public ObservableCollection<ControlXServiceDescriptor> Services { get; }

    [ReactiveCommand]
    private async Task OpenService(ControlXServiceDescriptor descriptor) =>
        _opened(descriptor, await _clientService.CreateControlXService(descriptor.Name));

    private void OnServicesChanged(CollectionChangedEventArgs<ControlXServiceDescriptor> e)
    {
        if (e.Reason == CollectionChangedReason.Removed && e.OldItem != null)
        {
            Services.Remove(e.OldItem);
        }
        else if (e.NewItem != null)
        {
            // The descriptor is changed in place; putting it back redraws its row.
            var index = Services.IndexOf(e.NewItem);
            if (index < 0)
                Services.Add(e.NewItem);
            else
                Services[index] = e.NewItem;
        }
    }

    public void Dispose() => _subscription.Dispose();
}
