using System.Reactive.Linq;
using Avalonia;
using Avalonia.Styling;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.Settings;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;
using Talneto.ControlX.UIClient.ViewModels.Dialogs;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// View model of MainView: the current page and the top-right bar (theme, About, language,
/// simple mode, remember me, service selection and logout).
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    public const string DarkTheme = "DarkTheme";
    public const string LightTheme = "LightTheme";

    /// <summary>
    /// The key App loads the user settings under.
    /// </summary>
    public const string UserSettingsKey = "mainSections";

    public static readonly IReadOnlyList<string> ThemeNames = [DarkTheme, LightTheme];
    public static readonly IReadOnlyList<string> LanguageNames = ["en-US", "zh-CN"];

    private readonly UserSettings _userSettings;

    /// <summary>
    /// The page shown under the bar, found through the view locator.
    /// </summary>
    [Reactive] private object? _contentViewModel;
    [Reactive] private bool _isContentEnabled = true;
    [Reactive] private bool _isDarkTheme;
    [Reactive] private bool _isRememberMe;
    [Reactive] private bool _isLogined;

    public MainViewModel(UserSettings userSettings)
    {
        _userSettings = userSettings;

        Themes = ThemeNames.Select(name => new MenuOptionViewModel(name)).ToList();
        Languages = LanguageNames.Select(name => new MenuOptionViewModel(name)).ToList();
        ApplyTheme(userSettings.CurrentTheme);
        MarkSelected();
    }

    public IReadOnlyList<MenuOptionViewModel> Themes { get; }

    public IReadOnlyList<MenuOptionViewModel> Languages { get; }

    public Interaction<AboutWindowViewModel, bool> AboutInteraction { get; } = new();

    /// <summary>
    /// The service pages come with the login; until then their commands stay disabled.
    /// </summary>
    private IObservable<bool> CanUseService => this.WhenAnyValue(viewModel => viewModel.IsLogined);

    [ReactiveCommand(CanExecute = nameof(CanUseService))]
    private void SelectService()
    {
    }

    [ReactiveCommand(CanExecute = nameof(CanUseService))]
    private void Logout()
    {
    }

    [ReactiveCommand]
    private void SwitchToDarkTheme() => ChangeTheme(DarkTheme);

    [ReactiveCommand]
    private void SwitchToLightTheme() => ChangeTheme(LightTheme);

    [ReactiveCommand]
    private void ChangeTheme(string name)
    {
        ApplyTheme(name);
        _userSettings.CurrentTheme = name;
        ControlXClientStorage.SaveObject(_userSettings, UserSettingsKey);
        MarkSelected();
    }

    [ReactiveCommand]
    private void ChangeLanguage(string name)
    {
        LocalizationManager.Localizer.SwitchLanguage(name);
        _userSettings.CurrentLanguage = name;
        ControlXClientStorage.SaveObject(_userSettings, UserSettingsKey);
        MarkSelected();
        // The menu converts the names again, now into the new language.
        foreach (var option in Themes.Concat(Languages))
            option.RaisePropertyChanged(nameof(MenuOptionViewModel.Name));
    }

    [ReactiveCommand]
    private void ToggleSimpleMode() =>
        LayoutManagerCoreViewModel.Instance.IsSimpleMode = !LayoutManagerCoreViewModel.Instance.IsSimpleMode;

    [ReactiveCommand]
    private void ToggleRememberMe() => IsRememberMe = !IsRememberMe;

    [ReactiveCommand]
    private async Task About() => await AboutInteraction.Handle(new AboutWindowViewModel());

    private void ApplyTheme(string name)
    {
        IsDarkTheme = name != LightTheme;
        if (Application.Current is { } application)
            application.RequestedThemeVariant = IsDarkTheme ? ThemeVariant.Dark : ThemeVariant.Light;
    }

    private void MarkSelected()
    {
        var theme = IsDarkTheme ? DarkTheme : LightTheme;
        foreach (var option in Themes)
            option.IsSelected = option.Name == theme;
        foreach (var option in Languages)
            option.IsSelected = option.Name == _userSettings.CurrentLanguage;
    }
}

/// <summary>
/// One entry of the theme or language menu; <see cref="Name"/> is both the command parameter and
/// the localization key of its text.
/// </summary>
public partial class MenuOptionViewModel(string name) : ViewModelBase
{
    [Reactive] private bool _isSelected;

    public string Name { get; } = name;
}
