/*
 * Opens the system file and folder pickers and writes the chosen local path into the view model's
 * ProjectFile or DownloadFolder.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using ReactiveUI.Avalonia;
using Talneto.ControlX.UIClient.ViewModels.Sections;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.Views.Sections;

/// <summary>
/// The pickers live here so the view model only takes paths; a path can also be typed.
/// </summary>
public partial class ImportExportView : ReactiveUserControl<ImportExportViewModel>
{
    public ImportExportView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// This is async void because it is a Click handler. A canceled picker returns an empty list,
    /// so ProjectFile keeps its current value.
    /// </summary>
    private async void ChooseProjectFile_Click(object? sender, RoutedEventArgs e)
    {
        // Without a TopLevel the control is not yet in a window, so there is no storage provider
        // to open a picker. Without a view model there is nothing to write the path to.
        if (TopLevel.GetTopLevel(this) is not { } topLevel || ViewModel is null)
            return;

        var files = await topLevel.StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = LocalizationManager.Localizer["IEChooseFile"],
            AllowMultiple = false
        });
        // TryGetLocalPath gives null for an item that is not a local file, and such a pick is
        // ignored.
        if (files.Count > 0 && files[0].TryGetLocalPath() is { } path)
            ViewModel.ProjectFile = path;
    }

    private async void ChooseFolder_Click(object? sender, RoutedEventArgs e)
    {
        if (TopLevel.GetTopLevel(this) is not { } topLevel || ViewModel is null)
            return;

        var folders = await topLevel.StorageProvider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = LocalizationManager.Localizer["IEChooseFolder"],
            AllowMultiple = false
        });
        // The same rule applies as for the file picker: a canceled or non-local pick leaves
        // DownloadFolder unchanged.
        if (folders.Count > 0 && folders[0].TryGetLocalPath() is { } path)
            ViewModel.DownloadFolder = path;
    }
}
