using Talneto.ControlX.UIClient.Service.Common;

namespace Talneto.ControlX.UIClient.Settings;

/// <summary>
/// The user's choices kept between runs: theme ("DarkTheme"/"LightTheme") and UI language
/// ("en-US"/"zh-CN"), and the login fields while "Remember me" is on.
/// </summary>
public class UserSettings
{
    public string CurrentTheme { get; set; } = "DarkTheme";

    public string CurrentLanguage { get; set; } = "en-US";

    /// <summary>
    /// The fields of the last successful login, kept only while "Remember me" is on.
    /// </summary>
    public LoginOptions? RememberedLogin { get; set; }
}
