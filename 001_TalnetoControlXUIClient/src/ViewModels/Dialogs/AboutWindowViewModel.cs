using System.Reactive;
using DialogHostAvalonia;
using Talneto.ControlX.UIClient.Utils;
using Talneto.LocalizationService.Core.Localization;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Dialogs;

public partial class AboutWindowViewModel : ViewModelBase
{
    /// <summary>
    /// The label is looked up each time the property is read.
    /// </summary>
    public string ClientVersion =>
        $"{LocalizationManager.Localizer["Version"]} {ApplicationInfo.Version}";

    public string Copyright => $"© Copyright 2014-2026 TALNETO";

    [ReactiveCommand]
    private void CloseDialog()
    {
        DialogHost.Close("MainDialogHost");
    }
}
