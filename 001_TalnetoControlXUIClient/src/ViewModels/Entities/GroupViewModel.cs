using System.Collections.ObjectModel;
using Talneto.ControlX.Data.MultiplayerDto;

namespace Talneto.ControlX.UIClient.ViewModels.Entities;

/// <summary>
/// A group of scenarios as the service screen's overview shows it: its place, name and scenarios.
/// </summary>
public class GroupViewModel : ViewModelBase
{
    public GroupViewModel(DmxGroupDto group, int order)
    {
        Id = group.Id;
        Order = order;
        Name = group.Name;
        PlayerTasks = new ObservableCollection<PlayerTaskViewModel>(group.Actions.OrderBy(action => action.Key)
            .Select(action => new PlayerTaskViewModel
            {
                Name = action.Value.Name,
                Level = action.Value.Level,
                IsActive = group.Current == action.Key,
            }));
    }

    public int Id { get; }

    public int Order { get; }

    public string Name { get; }

    public ObservableCollection<PlayerTaskViewModel> PlayerTasks { get; }
}
