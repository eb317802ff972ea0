using ReactiveUI;

namespace Talneto.ControlX.UIClient.ViewModels;

public class ViewModelBase : ReactiveObject
{
}
