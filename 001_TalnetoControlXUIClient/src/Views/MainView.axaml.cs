/*
 * Shows the about dialog in the host named MainDialogHost when the view model raises its about
 * interaction, and returns whether the dialog closed with true.
 */
using Avalonia.Controls;
using DialogHostAvalonia;
using Talneto.ControlX.UIClient.ViewModels;
using ReactiveUI;
using ReactiveUI.Avalonia;
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;

namespace Talneto.ControlX.UIClient.Views;

public partial class MainView : ReactiveUserControl<MainViewModel>
{
    public MainView()
    {
        InitializeComponent();

        this.WhenActivated(disposables =>
        {
            // With no view model at activation, no handler is registered for that activation.
            if (ViewModel is not null)
            {
                disposables(ViewModel.AboutInteraction.RegisterHandler(AboutHandler));
            }
        });
    }

    private async Task AboutHandler(IInteractionContext<AboutWindowViewModel, bool> context)
    {
        var result = await DialogHost.Show(context.Input, "MainDialogHost");

        // A null or non-bool dialog result counts as false.
        context.SetOutput(result is bool b && b);
    }
}
