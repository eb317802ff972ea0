/*
 * Marks recent history messages as started once they can be seen. Added recent messages are
 * started when the ItemsHistory control's top bound is zero, and every viewport change starts each
 * recent message whose container overlaps the visible area. IsStarted is only ever set to true
 * here, never cleared.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Threading;
using ReactiveUI.Avalonia;
using DynamicData;
using DynamicData.Binding;
using Talneto.ControlX.UIClient.ViewModels;
using ReactiveUI;

namespace Talneto.ControlX.UIClient.Views;

public partial class HistoryManagerView : ReactiveUserControl<HistoryManagerViewModel>
{

    public HistoryManagerView()
    {
        InitializeComponent();

        this.WhenActivated(d =>
        {
            // With no view model at activation nothing is subscribed until the next activation.
            if (ViewModel != null)
            {
                var historyMessages = ViewModel?.HistoryMessages;
                if (historyMessages is null)
                {
                    return;
                }

                // Changes are handled on the UI thread because the handler reads control layout;
                // the subscription and the list it reads end when the view deactivates.
                var messages = historyMessages.ToObservableChangeSet().AsObservableList();
                d(messages);
                d(messages.Connect()
                    .ObserveOn(new AvaloniaSynchronizationContext())
                    .Do(CheckMessageContainer)
                    .Subscribe());
            }
        });
    }

    /// <summary>
    /// Only Add changes are inspected; removals, moves and replacements leave IsStarted untouched.
    /// </summary>
    private void CheckMessageContainer(IChangeSet<HistoryMessageViewModel> x)
    {
        foreach (var change in x)
        {
            if (change.Reason == ListChangeReason.Add)
            {
                var vm = change.Item.Current;
                if (vm.IsRecent)
                {
                    if (ItemsHistory.Bounds.Top == 0)
                    {
                        vm.IsStarted = true;
                    }
                }
            }
        }
    }

    private void ItemsControl_EffectiveViewportChanged(object? sender, Avalonia.Layout.EffectiveViewportChangedEventArgs e)
    {
        if (ViewModel?.HistoryMessages == null)
        {
            return;
        }

        try
        {
            // The list is copied first, so the loop works over a snapshot; any exception ends the
            // pass quietly and later items wait for the next viewport change.
            foreach (var item in ViewModel.HistoryMessages.ToList().Where(x => x.IsRecent))
            {
                // Items without a realized container come back null and are skipped.
                var container = ItemsHistory.ContainerFromItem(item);
                if (container != null)
                {
                    // For example, a viewport of height 300 and a container spanning 250 to 350
                    // overlap, so that item starts.
                    if (e.EffectiveViewport.Intersects(container.Bounds))
                    {
                        item.IsStarted = true;
                    }
                }
            }
        }
        catch (Exception)
        {
            // ignored
        }
    }
}
