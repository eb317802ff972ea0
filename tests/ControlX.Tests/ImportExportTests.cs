/*
 * Drives the import/export section's view model against the session's service: importing a project
 * file in parts, downloading an archive to a folder, cancelling a download, and enabling the
 * view's import button. Each test instance gets its own temp folder, created before the base
 * session starts and removed after it stops. Progress and status are read from the view model's
 * properties. Results are checked on the host's project and file exchange, and on disk.
 */
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ReactiveUI;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Sections;
using Talneto.LocalizationService.Core.Localization;

namespace ControlX.Tests;

/// <summary>The Import/Export section against the in-process stand-in.</summary>
public class ImportExportTests : StandInSession
{
    /// <summary>
    /// A fresh GUID for each test instance keeps repeated or parallel runs from sharing files.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "controlx-tests", Guid.NewGuid().ToString("N"));

    public override async ValueTask InitializeAsync()
    {
        Directory.CreateDirectory(_folder);
        await base.InitializeAsync();
        // The tests depend on the part size and timeout having arrived from the service, so setup
        // waits until both are non-null.
        await TestWait.Until(() => Service.PartSize != null && Service.Timeout != null);
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        // The folder is removed recursively, along with any downloaded archive, only after the
        // base session has stopped.
        Directory.Delete(_folder, true);
    }

    [AvaloniaFact]
    public async Task Importing_a_file_shows_progress_and_the_finish_stage_and_the_project_changes()
    {
        await Service.SetPartSize(1000);
        await TestWait.Until(() => Service.PartSize == 1000);
        var file = Path.Combine(_folder, "Gala show.cxp");
        // 2500 bytes at 1000 per part make three parts (1000, 1000, 500). That is why the expected
        // percents step by thirds: 0, 33, 66, 100.
        await File.WriteAllBytesAsync(file, new byte[2500]);
        var section = new ImportExportViewModel(Service) { ProjectFile = file };
        var percents = new List<int>();
        // WhenAnyValue emits the current value first and may repeat values, which is why the
        // assertion applies Distinct.
        using var _ = section.WhenAnyValue(vm => vm.UploadPercent).Subscribe(percents.Add);

        await section.ImportNewProjectCommand.Execute();

        await TestWait.Until(() => section.UploadStatus == LocalizationManager.Localizer["IEImportFinished"]);
        Assert.Equal([0, 33, 66, 100], percents.Distinct());
        // The project takes its name from the file name without its extension.
        Assert.Equal("Gala show", Host.Project.Project.Name);
        Assert.Equal("create", Host.FileExchange.ReceivedOperation);
        Assert.False(section.IsUploading);
    }

    [AvaloniaFact]
    public async Task Downloading_to_a_folder_shows_completion_and_the_archive_is_there()
    {
        var section = new ImportExportViewModel(Service) { DownloadFolder = _folder };

        await section.DownloadCommand.Execute();

        await TestWait.Until(() => section.DownloadStatus == string.Format(LocalizationManager.Localizer["IEDownloadCompleted"], _folder));
        Assert.Equal(100, section.DownloadPercent);
        Assert.False(section.IsDownloading);
        Assert.Single(Directory.GetFiles(_folder, "*.zip"));
    }

    [AvaloniaFact]
    public async Task Cancelling_a_download_shows_it_and_frees_the_download_button()
    {
        // No controller answers for "ghost", so the download waits until it is cancelled.
        var ghost = await Client.CreateControlXService("ghost");
        var section = new ImportExportViewModel(ghost) { DownloadFolder = _folder };
        await section.DownloadCommand.Execute();
        // While the download is pending, the download command stays disabled.
        Assert.False(await section.DownloadCommand.CanExecute.FirstAsync());

        await section.CancelDownloadCommand.Execute();

        await TestWait.Until(() => !section.IsDownloading);
        // Formatting with an empty string gives the message's fixed opening, which the status must
        // start with, whatever is filled in after it.
        Assert.StartsWith(string.Format(LocalizationManager.Localizer["IEDownloadCancelled"], ""), section.DownloadStatus);
        Assert.True(await section.DownloadCommand.CanExecute.FirstAsync());
        await ghost.Stop();
    }

    [AvaloniaFact]
    public void The_section_shows_its_view_and_import_waits_for_a_file()
    {
        var section = new ImportExportViewModel(Service);
        // The app's view locator picks the view for the section.
        var window = Show(section, 900, 700);

        var view = window.GetVisualDescendants().OfType<ImportExportView>().Single();
        var import = view.GetVisualDescendants().OfType<Button>().Single(b => b.Command == section.ImportNewProjectCommand);
        // With no project file set, the import button starts out disabled.
        Assert.False(import.IsEffectivelyEnabled);
        view.FindControl<TextBox>("ProjectFileBox")!.Text = "/tmp/project.cxp";
        // Running the dispatcher's jobs lets the text box binding reach the view model and the
        // command's CanExecute update.
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("/tmp/project.cxp", section.ProjectFile);
        Assert.True(import.IsEffectivelyEnabled);
        window.Close();
    }
}
