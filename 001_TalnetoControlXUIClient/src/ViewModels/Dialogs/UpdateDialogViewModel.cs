/*
 * Downloads the latest update as soon as the dialog activates and shows its progress in
 * CurrentProgress. After a successful download the user applies the update now or on exit. Every
 * outcome closes the "MainDialogHost" dialog, with false on failure and true on success.
 */
using System.Reactive.Disposables;
using System.Threading.Tasks;
using DialogHostAvalonia;
using Talneto.ControlX.UIClient.ViewModels.Utils;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Dialogs;

public partial class UpdateDialogViewModel : ViewModelBase
{
    private readonly IUpdateChecker _updateChecker;

    [Reactive] private int _currentProgress;
    [Reactive] private bool _isDownloaded;
    [Reactive] private bool _isUpdating;
    [Reactive] private string _message;

    public UpdateDialogViewModel(IUpdateChecker updateChecker)
    {
        _updateChecker = updateChecker;
        // The message starts out as the last version string from the update info.
        Message = updateChecker.GetUpdateInfo().LastVersion;
        this.WhenActivated(async (Action<IDisposable> disposable) =>
        {
            await DownloadLatestVersion();
        });
    }

    [ReactiveCommand]
    private async Task DownloadLatestVersion()
    {
        CurrentProgress = 0;
        // The callback updates progress while downloading; on success it is forced to 100 in case
        // the last report was lower.
        if (await _updateChecker.DownloadLatestVersionAsync(progress => CurrentProgress = progress))
        {
            CurrentProgress = 100;
            IsDownloaded = true;
        }
        else
        {
            // A failed download closes the dialog with false and never sets IsDownloaded.
            DialogHost.Close("MainDialogHost", false);
        }
    }

    [ReactiveCommand]
    private void ApplyNow()
    {
        try
        {
            _updateChecker.ApplyUpdates();
        }
        catch (Exception)
        {
            // The return stops the dialog from being closed a second time with true.
            DialogHost.Close("MainDialogHost", false);
            return;
        }

        DialogHost.Close("MainDialogHost", true);
    }

    [ReactiveCommand]
    private void ApplyWhenExit()
    {
        try
        {
            _updateChecker.WaitExitThenApplyUpdates();
        }
        catch (Exception)
        {
            DialogHost.Close("MainDialogHost", false);
            return;
        }

        DialogHost.Close("MainDialogHost", true);
    }
}
