using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Talneto.ControlX.UIClient.Service.Extensions;
using Talneto.ControlX.UIClient.Snackbar;
using Talneto.ControlX.UIClient.ViewLocator;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Utils;
using Talneto.ControlX.UIClient.Views;
using Talneto.LocalizationService.Core.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Talneto.ControlX.UIClient.Settings;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;

namespace Talneto.ControlX.UIClient;

public class App : Application
{
  /// <summary>
  /// Defaults in place until startup replaces them with the stored settings.
  /// </summary>
  public UserSettings UserSettings { get; private set; } = new UserSettings()
  {
    CurrentTheme = "DarkTheme",
    CurrentLanguage = "en-US"
  };

  private IServiceProvider ServiceProvider { get; set; } = null!;

  public override void Initialize()
  {
    AvaloniaXamlLoader.Load(this);
  }

  public override void OnFrameworkInitializationCompleted()
  {
    ServiceProvider = ServicesCreate();

    AddViews();

    // A null load, such as nothing saved under "mainSections", falls back to the same dark-theme,
    // en-US defaults as the property initializer.
    UserSettings = ControlXClientStorage.LoadObject<UserSettings>("mainSections") ??
        new UserSettings()
        {
          CurrentTheme = "DarkTheme",
          CurrentLanguage = "en-US"
        };

    // A null assembly name is passed on as an empty string.
    LocalizationManager.Initialize(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name ?? string.Empty, "en-US");

    LocalizationManager.Localizer.SwitchLanguage(UserSettings.CurrentLanguage);

    // Resolved only after localization is initialized and switched, so the singleton is first
    // constructed with the saved language already active.
    MainViewModel vm = ServiceProvider.GetRequiredService<MainViewModel>();

    // Check if the application is running in desktop mode
    if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
    {
      desktop.MainWindow = new MainWindow
      {
        DataContext = vm,
      };
    }
    else if (ApplicationLifetime is IActivityApplicationLifetime activity)
    {
      // Every view this factory makes shares the one singleton view model.
      activity.MainViewFactory = () => new MainView()
      {
        DataContext = vm
      };
    }
    else if (ApplicationLifetime is ISingleViewApplicationLifetime single)
    {
      single.MainView = new MainView()
      {
        DataContext = vm
      };
    }

    base.OnFrameworkInitializationCompleted();
  }

  private IServiceProvider ServicesCreate()
  {
    var serviceCollection = new ServiceCollection();

    // logging
    serviceCollection.AddLogging(builder =>
    {
      // add debug logging
      builder.AddDebug();

      // set minimum log level
      builder.SetMinimumLevel(LogLevel.Information);
    });

    // add viewmodels as singletons
    serviceCollection.AddSingleton<MainViewModel>();

    // snackbar viewmodels as singletons
    serviceCollection.AddSingleton<SnackbarService>();

    // Only Android and browser get the fake; every other platform, iOS included, gets the real
    // checker.
    if (!OperatingSystem.IsAndroid() && !OperatingSystem.IsBrowser())
    {
      // add our UpdateChecker to be injected in viewmodels as singleton
      serviceCollection.AddSingleton<IUpdateChecker, UpdateChecker>();
    }
    else
    {
      // there are no updates for mobile, so we are using a fake here
      serviceCollection.AddSingleton<IUpdateChecker, FakeUpdateChecker>();
    }

    serviceCollection.AddMqttControlXClientService();

    return serviceCollection.BuildServiceProvider();
  }

  private void AddViews()
  {
    // load all static ViewLocators as StaticViewLocator is only a selector for static types
    IStaticViewLocator? staticViewLocator = DataTemplates
        .OfType<IStaticViewLocator>()
        .FirstOrDefault();

    // Without an IStaticViewLocator among the data templates, view registration is skipped without
    // error.
    if (staticViewLocator is null) return;

    ViewRegistrator.RegisterViews(staticViewLocator);
  }
}
