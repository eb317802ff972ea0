/*
 * Drives upload and download of the controller's project through the service and mirrors their
 * progress into bindable status properties. The import commands share one guard and one routine.
 * That routine marks the upload active, calls the service, and then judges success by whether
 * UploadCompleted was seen. The download command sets the download state, and the service's
 * started, progress, completed and cancelled events then update it. All subscriptions are kept
 * together and released on deactivation.
 */
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using System.Reactive.Linq;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Common.Mqtt.MqttFileExchanger;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.ViewModels.Sections;

/// <summary>
/// Uploads a project file to the controller (as a new project, an update or a restore) and
/// downloads the controller's project archive into a folder. The view picks the file and the
/// folder; this view model takes their paths. Service events arrive on MQTT threads and are
/// applied on the UI thread.
/// </summary>
public partial class ImportExportViewModel : ServiceSection
{
    private readonly ControlXService _service;
    private readonly CompositeDisposable _subscriptions = new();
    /// <summary>
    /// Set only by the UploadCompleted handler and reset at the start of each import. Import reads
    /// it after the service call returns to tell a finished upload from one that ended silently.
    /// </summary>
    private bool _uploadCompleted;

    protected override string _headerKey { get; set; } = "ImportExport";

    [Reactive] private string _projectFile = string.Empty;
    [Reactive] private string _downloadFolder = string.Empty;
    [Reactive] private int _uploadPercent;
    [Reactive] private int _downloadPercent;
    [Reactive] private string _uploadStatus = string.Empty;
    [Reactive] private string _downloadStatus = string.Empty;
    [Reactive] private bool _isUploading;
    [Reactive] private bool _isDownloading;

    private readonly IObservable<bool> _canImport;
    private readonly IObservable<bool> _canDownload;
    private readonly IObservable<bool> _canCancelDownload;

    public ImportExportViewModel(ControlXService service)
    {
        _service = service;

        // All three import commands share this guard, so none can start while an upload is running
        // or without a file path.
        _canImport = this.WhenAnyValue(vm => vm.ProjectFile, vm => vm.IsUploading,
            (file, uploading) => !string.IsNullOrWhiteSpace(file) && !uploading);
        _canDownload = this.WhenAnyValue(vm => vm.DownloadFolder, vm => vm.IsDownloading,
            (folder, downloading) => !string.IsNullOrWhiteSpace(folder) && !downloading);
        // Cancel is enabled only while a download is marked as running. The command, completion,
        // cancellation and failure paths keep that flag up to date.
        _canCancelDownload = this.WhenAnyValue(vm => vm.IsDownloading);

        UiEvents.OnUi(h => service.UploadStarted += h, h => service.UploadStarted -= h, () => UploadPercent = 0).DisposeWith(_subscriptions);
        UiEvents.OnUi<UploadProgressArgs>(h => service.UploadProgress += h, h => service.UploadProgress -= h, e =>
        {
            UploadPercent = Percent(e);
            // The localized text takes the current part and the total parts as its two format
            // arguments.
            UploadStatus = string.Format(LocalizationManager.Localizer["IEImportSending"], e.CurrentPart, e.TotalParts);
        }).DisposeWith(_subscriptions);
        UiEvents.OnUi(h => service.UploadCompleted += h, h => service.UploadCompleted -= h, () =>
        {
            _uploadCompleted = true;
            UploadStatus = LocalizationManager.Localizer["IEImportSent"];
        }).DisposeWith(_subscriptions);
        // The controller reports its stages of applying the file; the last one has IsFinish.
        UiEvents.OnUi<FileOperationData>(h => service.FileOperationDataReceived += h, h => service.FileOperationDataReceived -= h,
            data => UploadStatus = LocalizationManager.Localizer[data.IsFinish ? "IEImportFinished" : "IEImportApplying"]).DisposeWith(_subscriptions);

        UiEvents.OnUi(h => service.DownloadStarted += h, h => service.DownloadStarted -= h,
            () => DownloadStatus = LocalizationManager.Localizer["IEDownloadReceiving"]).DisposeWith(_subscriptions);
        UiEvents.OnUi<UploadProgressArgs>(h => service.DownloadProgress += h, h => service.DownloadProgress -= h,
            e => DownloadPercent = Percent(e)).DisposeWith(_subscriptions);
        UiEvents.OnUi(h => service.DownloadCompleted += h, h => service.DownloadCompleted -= h, () =>
        {
            IsDownloading = false;
            // Set explicitly so the bar shows full whatever the last progress event reported.
            DownloadPercent = 100;
            DownloadStatus = string.Format(LocalizationManager.Localizer["IEDownloadCompleted"], DownloadFolder);
        }).DisposeWith(_subscriptions);
        UiEvents.OnUi<string>(h => service.DownloadCancelled += h, h => service.DownloadCancelled -= h, reason =>
        {
            IsDownloading = false;
            DownloadStatus = string.Format(LocalizationManager.Localizer["IEDownloadCancelled"], reason);
        }).DisposeWith(_subscriptions);
    }

    [ReactiveCommand(CanExecute = nameof(_canImport))]
    private Task ImportNewProject() => Import(_service.ImportNewProject);

    [ReactiveCommand(CanExecute = nameof(_canImport))]
    private Task UpdateProject() => Import(_service.UpdateProject);

    [ReactiveCommand(CanExecute = nameof(_canImport))]
    private Task RestoreProject() => Import(_service.RestoreProject);

    /// <summary>
    /// The service's import calls return nothing; an upload the controller refused or that stopped
    /// between parts ends without UploadCompleted.
    /// </summary>
    private async Task Import(Func<string, CancellationToken, Task> upload)
    {
        // These are reset before the call so that a previous upload's completion flag or
        // percentage cannot carry over into this one.
        IsUploading = true;
        _uploadCompleted = false;
        UploadPercent = 0;
        UploadStatus = LocalizationManager.Localizer["IEImportRequest"];
        try
        {
            // The service call gets the chosen path and no cancellation. The delegate passed in
            // decides which of the three operations runs.
            await upload(ProjectFile, CancellationToken.None);
            // The progress events are posted to the UI thread; they run before this check.
            await Dispatcher.UIThread.InvokeAsync(() => { }, DispatcherPriority.Background);
            if (!_uploadCompleted)
                UploadStatus = LocalizationManager.Localizer["IEImportFailed"];
        }
        catch (Exception e)
        {
            // An exception from the service is shown as the failure text followed by its message.
            UploadStatus = $"{LocalizationManager.Localizer["IEImportFailed"]} {e.Message}";
        }
        finally
        {
            // Cleared in every case, which re-enables the import commands through the guard.
            IsUploading = false;
        }
    }

    [ReactiveCommand(CanExecute = nameof(_canDownload))]
    private async Task Download()
    {
        DownloadPercent = 0;
        DownloadStatus = LocalizationManager.Localizer["IEDownloadRequest"];
        // Set before the request, so a completion that arrives first is not overwritten.
        IsDownloading = true;
        // A false result is shown as a failure and clears the running flag, which disables cancel
        // again.
        if (!await _service.StartDownload(DownloadFolder))
        {
            IsDownloading = false;
            DownloadStatus = LocalizationManager.Localizer["IEDownloadFailed"];
        }
    }

    [ReactiveCommand(CanExecute = nameof(_canCancelDownload))]
    private void CancelDownload() => _service.CancelDownload();

    public override void Deactivate()
    {
        base.Deactivate();
        // Detaches all service handlers registered in the constructor.
        _subscriptions.Dispose();
    }

    /// <summary>
    /// Zero total parts yields 100 instead of dividing by zero. Otherwise integer division rounds
    /// down: part 3 of 8 gives 300 / 8 = 37.
    /// </summary>
    private static int Percent(UploadProgressArgs e) => e.TotalParts == 0 ? 100 : e.CurrentPart * 100 / e.TotalParts;
}
