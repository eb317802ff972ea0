using Talneto.ControlX.UIClient.Models;
using Talneto.ControlX.UIClient.ViewModels.Explorers.BaseModels;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talneto.ControlX.UIClient.Services;

/// <summary>
/// Supplies the project explorer tree, with one asynchronous loader for the whole root and one for
/// each top-level section.
/// </summary>
public interface IProjectExplorerService
{
    /// <summary>
    /// Loads all project sections and returns them as a hierarchical structure of FileExplorerViewModel objects.
    /// </summary>
    Task<FileExplorerViewModel> LoadAllSectionsAsync();

    /// <summary>
    /// Loads devices from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    Task<List<FileExplorerViewModel>> LoadDevicesAsync();

    /// <summary>
    /// Loads PLC programs from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    Task<List<FileExplorerViewModel>> LoadPlcProgramsAsync();

    /// <summary>
    /// Loads HMI pages from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    Task<List<FileExplorerViewModel>> LoadHmiPagesAsync();

    /// <summary>
    /// Loads visualization pages from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    Task<List<FileExplorerViewModel>> LoadVisualizationsAsync();

    /// <summary>
    /// Loads alarms from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    Task<List<FileExplorerViewModel>> LoadAlarmsAsync();

    /// <summary>
    /// Loads external sources from memory and returns them as FileExplorerViewModel objects.
    /// </summary>
    Task<List<FileExplorerViewModel>> LoadExternalSourcesAsync();

    /// <summary>
    /// Returns a single Modules folder holding a nested subtree, while the other section loaders
    /// return flat lists.
    /// </summary>
    Task<FileExplorerViewModel> LoadModules();
}
