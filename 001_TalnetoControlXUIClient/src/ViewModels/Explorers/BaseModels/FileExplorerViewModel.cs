namespace Talneto.ControlX.UIClient.ViewModels.Explorers.BaseModels;

/// <summary>
/// One node of the project explorer tree (Services/ProjectExplorerService.cs builds them).
/// </summary>
public class FileExplorerViewModel
{
    public Guid Identifier { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public List<FileExplorerViewModel> Children { get; set; } = [];
}
