using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.SchedulerDto;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.Schedulers;

/// <summary>
/// One editable action row of a time: the payload published to the topic.
/// </summary>
public partial class JobActionViewModel : ViewModelBase
{
    [Reactive] private string _topic = string.Empty;
    [Reactive] private string _payload = string.Empty;

    public JobActionDto ToDto() => new() { Topic = Topic.Trim(), Payload = Payload };
}
