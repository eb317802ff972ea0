/*
 * Tests the main window, the theme and language commands, the About dialog, and the numeric input
 * controls on the headless platform, with no controller involved. ShowMainWindow builds the main
 * view model from the app's user settings, shows the window, and runs pending dispatcher work so
 * the visual tree exists before tests search it. The number-input tests type or paste into a
 * single control and check the text it keeps. Each test closes its window at the end.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.LogicalTree;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Xaml.Interactivity;
using DialogHostAvalonia;
using Talneto.ControlX.UIClient;
using Talneto.ControlX.UIClient.Settings;
using Talneto.ControlX.UIClient.Utils.PlatformProviders;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Controls;
using Talneto.LocalizationService.Core.Localization;

namespace ControlX.Tests;

/// <summary>The main window, its bar and the shell's settings, on the headless platform.</summary>
public class ShellTests
{
    private static (MainWindow Window, MainViewModel ViewModel) ShowMainWindow()
    {
        var vm = LoginFlowTests.NewMain(((App)Application.Current!).UserSettings);
        var window = new MainWindow { DataContext = vm };
        window.Show();
        // Running the queued work applies templates and bindings before the caller searches the
        // tree.
        Dispatcher.UIThread.RunJobs();
        return (window, vm);
    }

    [AvaloniaFact]
    public void Main_window_shows_the_main_view_with_its_bar()
    {
        var (window, _) = ShowMainWindow();

        var mainView = window.GetVisualDescendants().OfType<MainView>().Single();
        Assert.Contains(mainView.GetVisualDescendants().OfType<Button>(), b => b.IsVisible);
        // SingleOrDefault throws if there is more than one, so this asserts exactly one dialog
        // host.
        Assert.NotNull(mainView.GetVisualDescendants().OfType<DialogHost>().SingleOrDefault());
        window.Close();
    }

    [AvaloniaFact]
    public void Theme_commands_switch_the_theme_variant_and_the_saved_choice_is_restored()
    {
        var (window, vm) = ShowMainWindow();

        // Subscribing runs the command, and the asserts that follow expect the variant to change
        // at once.
        vm.SwitchToLightThemeCommand.Execute().Subscribe();
        Assert.Equal(ThemeVariant.Light, Application.Current!.ActualThemeVariant);
        // A view model loaded from the stored settings shows that the light choice was saved.
        var restored = LoginFlowTests.NewMain(ControlXClientStorage.LoadObject<UserSettings>(MainViewModel.UserSettingsKey)!);
        Assert.False(restored.IsDarkTheme);
        Assert.True(restored.Themes.Single(t => t.Name == MainViewModel.LightTheme).IsSelected);

        vm.SwitchToDarkThemeCommand.Execute().Subscribe();
        Assert.Equal(ThemeVariant.Dark, Application.Current.ActualThemeVariant);
        Assert.True(vm.Themes.Single(t => t.Name == MainViewModel.DarkTheme).IsSelected);
        window.Close();
    }

    [AvaloniaFact]
    public void Changing_language_changes_localized_texts()
    {
        var (window, vm) = ShowMainWindow();
        var themeItem = window.GetLogicalDescendants().OfType<MenuItem>()
            .Single(m => m.ItemsSource == vm.Themes);
        var english = themeItem.Header as string;

        vm.ChangeLanguageCommand.Execute("zh-CN").Subscribe();
        // The jobs are run after each language change so the header rebinds before it is read.
        Dispatcher.UIThread.RunJobs();
        var chinese = themeItem.Header as string;
        vm.ChangeLanguageCommand.Execute("en-US").Subscribe();
        Dispatcher.UIThread.RunJobs();

        // After switching back to en-US, the header again shows the localized "Theme" text.
        Assert.Equal(LocalizationManager.Localizer["Theme"], themeItem.Header);
        Assert.NotEqual(english, chinese);
        Assert.False(string.IsNullOrEmpty(chinese));
        window.Close();
    }

    [AvaloniaFact]
    public async Task About_opens_in_the_main_dialog_host_and_closes()
    {
        var (window, vm) = ShowMainWindow();

        var done = false;
        // done is set when the command completes, which the test waits for after closing the
        // dialog.
        vm.AboutCommand.Execute().Subscribe(_ => done = true);
        Dispatcher.UIThread.RunJobs();
        Assert.True(DialogHost.IsDialogOpen("MainDialogHost"));
        var about = window.GetVisualDescendants().OfType<AboutView>().Single();

        // The About view's first button closes the dialog; its command is run directly.
        about.FindDescendantOfType<Button>()!.Command!.Execute(null);
        Dispatcher.UIThread.RunJobs();

        Assert.False(DialogHost.IsDialogOpen("MainDialogHost"));
        await TestWait.Until(() => done);
        window.Close();
    }

    [AvaloniaFact]
    public void Number_field_takes_digits_that_can_reach_its_range_only()
    {
        var field = new NumericUpDown { Minimum = 100, Maximum = 512, FormatString = "0" };
        var window = new Window { Content = field };
        window.Show();
        var textBox = field.FindDescendantOfType<TextBox>()!;
        textBox.Focus();

        // "6" can only become 6, 60-69 or 600 and more; "1" and "10" are below 100 but more
        // digits bring them into it; a fourth digit passes 512.
        foreach (var key in new[] { "a", "6", "1", "0", "5", "9" })
            window.KeyTextInput(key);
        // Trace: "a" is not a digit; "6" is refused; "1", "10" and "105" are kept; "1059" passes
        // 512 and is refused.
        Assert.Equal("105", textBox.Text);

        textBox.Text = "";
        foreach (var key in new[] { "6", "5", "1", "3", "2" })
            window.KeyTextInput(key);
        // Trace: "6" is refused; "5" and "51" can still reach 500-512; "513" is refused; "512" is
        // kept.
        Assert.Equal("512", textBox.Text);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Number_text_box_behavior_pastes_only_a_number_in_its_range()
    {
        var textBox = new TextBox { Text = "" };
        // The behaviour allows 0-99 and at most two characters.
        Interaction.GetBehaviors(textBox).Add(new NumberTextBoxBehavior { Minimum = 0, Maximum = 99, MaxLenght = 2 });
        var window = new Window { Content = textBox };
        window.Show();
        textBox.Focus();

        // "abc" is not a number and 150 is above 99, so both leave the box empty; "42" is
        // accepted.
        foreach (var (clip, expected) in new[] { ("abc", ""), ("150", ""), ("42", "42") })
        {
            await window.Clipboard!.SetDataAsync(new SlowClipboardText(clip));
            textBox.Paste();
            await TestWait.Until(() => textBox.Text == expected);
            // The extra 100 ms shows that the late clipboard text does not change the box after
            // the first match.
            await Task.Delay(100);
            Assert.Equal(expected, textBox.Text);
        }
        window.Close();
    }

    /// <summary>Clipboard text that arrives a little later, as from a real clipboard.</summary>
    private sealed class SlowClipboardText(string text) : IAsyncDataTransfer, IAsyncDataTransferItem
    {
        /// <summary>
        /// Offers plain text only, as a single item that is this object itself.
        /// </summary>
        public IReadOnlyList<DataFormat> Formats => [DataFormat.Text];

        public IReadOnlyList<IAsyncDataTransferItem> Items => [this];

        /// <summary>
        /// Returns the text after 50 ms, whatever format is asked for.
        /// </summary>
        public async Task<object?> TryGetRawAsync(DataFormat format)
        {
            await Task.Delay(50);
            return text;
        }

        public void Dispose()
        {
        }
    }
}
