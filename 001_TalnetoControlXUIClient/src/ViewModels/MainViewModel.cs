using System.Reactive.Linq;
using Avalonia;
using Avalonia.Styling;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.UIClient.Factories;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Interfaces;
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
    private readonly IClientService _clientService;
    private readonly IServiceProvider _services;
    private readonly LoginViewModel _login;
    private SelectServiceViewModel? _selectService;
    private LoginOptions? _loginOptions;

    /// <summary>
    /// The page shown under the bar, found through the view locator.
    /// </summary>
    [Reactive] private object? _contentViewModel;
    [Reactive] private bool _isContentEnabled = true;
    [Reactive] private bool _isDarkTheme;
    [Reactive] private bool _isRememberMe;
    [Reactive] private bool _isLogined;

    public MainViewModel(UserSettings userSettings, IClientService clientService, IServiceProvider services)
    {
        _userSettings = userSettings;
        _clientService = clientService;
        _services = services;

        Themes = ThemeNames.Select(name => new MenuOptionViewModel(name)).ToList();
        Languages = LanguageNames.Select(name => new MenuOptionViewModel(name)).ToList();
        ApplyTheme(userSettings.CurrentTheme);
        MarkSelected();

        _login = new LoginViewModel(clientService, options =>
        {
            _loginOptions = options;
            SaveRememberedLogin();
        });
        // "Remember me" fills the login fields from the last run, and keeps them as the last login.
        if (userSettings.RememberedLogin is { } remembered)
        {
            _login.Fill(remembered);
            _loginOptions = remembered;
            IsRememberMe = true;
        }
        this.WhenAnyValue(viewModel => viewModel.IsRememberMe).Skip(1).Subscribe(_ => SaveRememberedLogin());
        ContentViewModel = _login;

        // Login state changes on MQTT threads too (a lost connection); the pages change on the UI thread.
        Observable.FromEventPattern<bool>(handler => clientService.LoginedChanged += handler,
                handler => clientService.LoginedChanged -= handler)
            .ObserveOn(new AvaloniaSynchronizationContext())
            .Select(e => Observable.FromAsync(() => OnLoginedChanged(e.EventArgs)))
            .Concat()
            .Subscribe();
    }

    public IReadOnlyList<MenuOptionViewModel> Themes { get; }

    public IReadOnlyList<MenuOptionViewModel> Languages { get; }

    public Interaction<AboutWindowViewModel, bool> AboutInteraction { get; } = new();

    /// <summary>
    /// The service pages come with the login; until then their commands stay disabled.
    /// </summary>
    private IObservable<bool> CanUseService => this.WhenAnyValue(viewModel => viewModel.IsLogined);

    [ReactiveCommand(CanExecute = nameof(CanUseService))]
    private async Task SelectService()
    {
        await LeaveService();
        ContentViewModel = _selectService;
    }

    [ReactiveCommand(CanExecute = nameof(CanUseService))]
    private async Task Logout()
    {
        await LeaveService();
        await _clientService.Logout();
    }

    private async Task OnLoginedChanged(bool isLogined)
    {
        IsLogined = isLogined;
        await LeaveService();
        _selectService?.Dispose();
        _selectService = isLogined ? new SelectServiceViewModel(_clientService, OpenService) : null;
        if (!isLogined)
            _login.Message = string.Empty;
        ContentViewModel = isLogined ? _selectService : _login;
    }

    private void OpenService(ControlXServiceDescriptor descriptor, ControlXService service) =>
        ContentViewModel = new MainServiceViewModel(service, descriptor, _clientService, _loginOptions ?? new LoginOptions(),
            ServiceSectionFactory.ForService(service, _services));

    /// <summary>
    /// Stops the open service screen, if one is shown.
    /// </summary>
    private async Task LeaveService()
    {
        if (ContentViewModel is MainServiceViewModel serviceScreen)
        {
            ContentViewModel = null;
            await serviceScreen.Leave();
        }
    }

    /// <summary>
    /// The login fields are kept (in the user settings file only) while "Remember me" is on.
    /// </summary>
    private void SaveRememberedLogin()
    {
        _userSettings.RememberedLogin = IsRememberMe ? _loginOptions : null;
        ControlXClientStorage.SaveObject(_userSettings, UserSettingsKey);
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
