using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Styling;
using Material.Styles.Controls;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Data;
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
using DialogHostAvalonia;

namespace Talneto.ControlX.UIClient;

public partial class App : Application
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

  private IViewRegistrator ViewRegistrator { get; } = new DefaultViewRegistrator();

  /// <summary>
  /// Reads settings and applies the culture before AvaloniaXamlLoader.Load, so resources loaded
  /// with the XAML see the chosen language. Any saved language that contains neither "CN"
  /// nor "EN" falls back to en-US.
  /// </summary>
  public override void Initialize()
  {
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

    #region Set UI Language by culture.
    // 在这里获取用户配置中的 UI Language 设置，设置 LocalizationService 的语言。
    var settings = UserSettings;

    //中文改中文
    if (settings.CurrentLanguage.Contains("CN", StringComparison.OrdinalIgnoreCase))
    {
      LocalizationManager.Localizer.SwitchLanguage("zh-CN");
      // The first-chance handler is attached only when the Chinese setting is active. It
      // runs for every exception thrown in the domain, including ones caught later, so it
      // only writes to the console and never rethrows.
      AppDomain.CurrentDomain.FirstChanceException += (sender, e) =>
      {
        Console.WriteLine($"[ExceptionOcc] (First Chance) by ControlX.UIClient: {e.Exception.GetType().FullName}: {e.Exception.Message}");
        // Binding chain and disposed-object exceptions get a one-line notice instead of a
        // full dump, which keeps the console log short.
        if (e.Exception is BindingChainException or ObjectDisposedException)
        {
          Console.WriteLine($"Ignored [{e.Exception.GetType()}] exception of binding failed and disposed.");
          // 忽略
        }
        else
        {
          Console.WriteLine($"Exception:\n {e.Exception}\n. ");
        }
      };
    }
    //英文改英文
    else if (settings.CurrentLanguage.Contains("EN", StringComparison.OrdinalIgnoreCase))
    {
      LocalizationManager.Localizer.SwitchLanguage("en-US");
    }
    else
    {
      //改为缺省的样式。
      LocalizationManager.Localizer.SwitchLanguage("en-US");
    }
    #endregion

    //加载并应用协议文件或者本地图标包。
    _ = LicensesProvider.GetInstance2(this);

    // Added before AvaloniaXamlLoader.Load so that markup loaded there can resolve this
    // converter as a static resource.
    this.Resources.Add("KeyToTranslationConverter", new Views.Converters.KeyToTranslationConverterCls());
    // Loading the XAML comes after the culture change and the license/icon load.
    AvaloniaXamlLoader.Load(this);
    // The code-built themes look up the theme's keys, so they come after the XAML load.
    RegisterCodeThemes();
    this.Styles.Add(new DialogHostStyles());
  }

  public override void OnFrameworkInitializationCompleted()
  {
    ServiceProvider = ServicesCreate();

    AddViews();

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

    // the settings read at start, shared with the view models
    serviceCollection.AddSingleton(UserSettings);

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

  /// <summary>
  /// Registers the themes, templates and converters the App pieces build in code under the keys
  /// their users look up. Each one looks up the keys of the ones before it (and the theme's
  /// Material keys), so the order matters.
  /// </summary>
  private void RegisterCodeThemes()
  {
    Resources["MaterialButtonSpinner"] = XamlClosure_1.Build_7(new TemplateServices(null));
    Resources[typeof(ButtonSpinner)] = CreateButtonSpinnerTheme();
    Resources[typeof(NumericUpDown)] = BuildNumericUpDownTheme();
    Resources["MyDataValidationErrorTemplate"] = CreateDataValidationErrorTemplate();
    Resources["MyMaterialDataValidationErrors"] = CreateMaterialDataValidationErrorsTheme();
    Resources[typeof(DataValidationErrors)] = CreateDataValidationErrorsTheme();
    Resources["ExpanderToggleButtonPart"] = CreateExpanderToggleButtonPartTheme();
    Resources["MaterialTopLevelMenuItem"] = CreateMenuBarItemTheme();
    Resources["MaterialMenu"] = CreateMaterialMenuTheme();
    Resources[typeof(Menu)] = CreateMenuTheme();
    Resources["MaterialMenuItem"] = CreateMaterialMenuItemTheme();
    Resources[typeof(MenuItem)] = CreateMenuItemTheme();
    Resources["MyMaterialSnackbarHost"] = CreateSnackbarHostTheme();
    Resources[typeof(SnackbarHost)] = BuildSnackbarHostTheme();
    Resources["BrushFromValueConverter"] = BuildBrushFromValueConverter();
    Resources["ServiceAddressTemplate"] = BuildServiceModeAddressTemplate();
    // The group expander and level box of the Actions section, and the row of a working scenario.
    Resources["MyMaterialExpander"] = Views.Themes.MyMaterialExpanderTheme.Create(CreateExpanderToggleButtonTheme("rotate(90deg)", "rotate(-90deg)"));
    Resources["MyFilledNumericUpDown"] = BuildNumericUpDownTheme();
    Resources["miniPlayerTask"] = Views.MainServiceView.CreatePlayerTaskTemplate();
    // The history's warning colour: dark gold on the light theme, yellow on the dark one.
    Resources.ThemeDictionaries[ThemeVariant.Light] = new ResourceDictionary { ["WarningBrush"] = BuildDarkGoldenrodBrush() };
    Resources.ThemeDictionaries[ThemeVariant.Dark] = new ResourceDictionary { ["WarningBrush"] = BuildYellowBrush() };
  }

  /// <summary>
  /// The theme around App.5's menu item template (Build_28): padding, the highlight of the
  /// item under the pointer, the check mark of a checked item and the arrow of a sub-menu only.
  /// </summary>
  private static ControlTheme CreateMaterialMenuItemTheme() => new(typeof(MenuItem))
  {
    Setters =
    {
      new Setter(TemplatedControl.BackgroundProperty, Brushes.Transparent),
      new Setter(TemplatedControl.PaddingProperty, new Thickness(8, 8, 16, 8)),
      new Setter(TemplatedControl.TemplateProperty,
        new FuncControlTemplate<MenuItem>((_, scope) => (Control)XamlClosure_1.Build_28(new TemplateServices(scope)))),
    },
    Children =
    {
      new Style(x => x.Nesting().Template().OfType<Border>().Name("PART_MenuItemHighlighter"))
      {
        Setters = { new Setter(Visual.OpacityProperty, 0d) }
      },
      new Style(x => x.Nesting().Not(y => y.Class(":disabled")).Class(":selected")
        .Template().OfType<Border>().Name("PART_MenuItemHighlighter"))
      {
        Setters = { new Setter(Visual.OpacityProperty, 0.13) }
      },
      new Style(x => x.Nesting().Class(":checked").Template().OfType<Path>().Name("PART_Check"))
      {
        Setters = { new Setter(Visual.OpacityProperty, 1d) }
      },
      new Style(x => x.Nesting().Class(":empty").Template().OfType<Path>().Name("PART_RightArrow"))
      {
        Setters = { new Setter(Visual.IsVisibleProperty, false) }
      },
      new Style(x => x.Nesting().Class(":disabled"))
      {
        Setters = { new Setter(Visual.OpacityProperty, 0.5) }
      },
    }
  };

  /// <summary>
  /// The services the decompiled builders ask their provider for: the template's name scope,
  /// and nothing else.
  /// </summary>
  private sealed class TemplateServices(INameScope? nameScope) : IServiceProvider
  {
    public object? GetService(Type serviceType) => serviceType == typeof(INameScope) ? nameScope : null;
  }
}
