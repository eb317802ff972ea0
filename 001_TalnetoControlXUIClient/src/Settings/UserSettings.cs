namespace Talneto.ControlX.UIClient.Settings;

/// <summary>
/// The user's choices kept between runs: theme ("DarkTheme"/"LightTheme") and UI language
/// ("en-US"/"zh-CN").
/// </summary>
public class UserSettings
{
    public string CurrentTheme { get; set; } = "DarkTheme";

    public string CurrentLanguage { get; set; } = "en-US";
}
