/*
 * Shows the service screen in a headless window and checks what the user sees: the section list,
 * the status texts, the switches in normal and simple mode, and the title and tab widths after a
 * language switch. The test changes the shared layout manager and localizer singletons and sets
 * both back before it ends.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Talneto.ControlX.UIClient.LayoutManager;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;
using Talneto.ControlX.UIClient.Views;
using Talneto.LocalizationService.Core.Localization;

namespace ControlX.Tests;

/// <summary>The merged service screen on the headless platform, showing the stand-in's service.</summary>
public class MainServiceViewTests : StandInSession
{
    protected override Setup Prepare => Setup.Host;

    [AvaloniaFact]
    public async Task Service_screen_loads_with_its_sections_status_bar_and_switches()
    {
        var (window, screen) = await ShowServiceScreen();
        await TestWait.Until(() => screen.IsInActiveSession);
        // Flushes pending UI work so bindings have filled the visual tree before it is searched.
        Dispatcher.UIThread.RunJobs();

        var view = window.GetVisualDescendants().OfType<MainServiceView>().Single();
        var sectionList = view.GetVisualDescendants().OfType<ListBox>().Single(l => l.ItemsSource == screen.Sections);
        Assert.Equal(screen.Sections.Count, sectionList.ItemCount);
        var texts = view.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains(screen.Version, texts);
        Assert.Contains(screen.ServiceUrl, texts);
        Assert.Contains(screen.Title, texts);
        Assert.True(view.IsEnabled);

        // Simple mode swaps the switches for On/Off texts.
        var switches = view.GetVisualDescendants().OfType<ToggleSwitch>().ToList();
        // Two switches are visible in normal mode; in simple mode none are.
        Assert.Equal(2, switches.Count(s => s.IsEffectivelyVisible));
        LayoutManagerCoreViewModel.Instance.IsSimpleMode = true;
        Dispatcher.UIThread.RunJobs();
        Assert.DoesNotContain(switches, s => s.IsEffectivelyVisible);
        // Simple mode lists the sections whose views change in it.
        string[] Listed() => sectionList.GetVisualDescendants().OfType<ListBoxItem>().Where(item => item.IsVisible)
            .Select(item => ((ServiceSection)item.DataContext!).Header).ToArray();
        // Only these three sections stay visible in simple mode; turning simple mode off shows all
        // ten again.
        Assert.Equal(["Dashboard", "Actions", "Scheduler"], Listed());
        // Simple mode is held on a shared instance, so it is reset before the rest of the test
        // runs.
        LayoutManagerCoreViewModel.Instance.IsSimpleMode = false;
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(10, Listed().Length);

        // The title follows the section header into another language; the service-mode tabs take their new widths.
        screen.SelectedSection = screen.Sections.OfType<ServiceModeSectionViewModel>().Single();
        Dispatcher.UIThread.RunJobs();
        // A tab fits when its arranged width equals its desired width for the current header text.
        bool TabsFit() => view.GetVisualDescendants().OfType<TabItem>().All(tab => tab.Bounds.Width == tab.DesiredSize.Width);
        LocalizationManager.Localizer.SwitchLanguage("zh-CN");
        Dispatcher.UIThread.RunJobs();
        Assert.Equal(screen.SelectedSection!.Header, screen.Title);
        Assert.NotEqual("Service mode", screen.Title);
        Assert.True(TabsFit());
        // Switching back to English restores the shared localizer, and the tabs are checked to fit
        // again.
        LocalizationManager.Localizer.SwitchLanguage("en-US");
        Dispatcher.UIThread.RunJobs();
        Assert.True(TabsFit());
        window.Close();
    }
}
