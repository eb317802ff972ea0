namespace Talneto.ControlX.UIClient.ViewModels.Explorers.BaseModels;

/// <summary>
/// One node of the project explorer tree (Services/ProjectExplorerService.cs builds them).
/// </summary>
public class FileExplorerViewModel
{
    public Guid Identifier { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public FileExplorerCollection Children { get; set; } = [];
}

/// <summary>
/// The children of a node; adding a list adds each of its nodes.
/// </summary>
public class FileExplorerCollection : List<FileExplorerViewModel>
{
    public void Add(IEnumerable<FileExplorerViewModel> nodes) => AddRange(nodes);
}
