using ReactiveUI.SourceGenerators;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Interfaces;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The login page: where the broker is and who logs in. Every login result is shown in
/// <see cref="Message"/>.
/// </summary>
public partial class LoginViewModel : ViewModelBase
{
    private readonly IClientService _clientService;
    private readonly Action<LoginOptions> _loggedIn;

    [Reactive] private string _host = string.Empty;
    [Reactive] private int _port = 1883;
    [Reactive] private MqttProtocols _protocol = MqttProtocols.Mqtt;
    [Reactive] private string _basepath = "mqtt";
    [Reactive] private string _username = string.Empty;
    [Reactive] private string _password = string.Empty;
    [Reactive] private string _message = string.Empty;

    public LoginViewModel(IClientService clientService, Action<LoginOptions> loggedIn)
    {
        _clientService = clientService;
        _loggedIn = loggedIn;
    }

    public IReadOnlyList<MqttProtocols> Protocols { get; } = Enum.GetValues<MqttProtocols>();

    /// <summary>
    /// A successful login hands its options on.
    /// </summary>
    [ReactiveCommand]
    private async Task Login()
    {
        // Nothing is sent while the host or the user name is missing.
        if (string.IsNullOrWhiteSpace(Host) || string.IsNullOrWhiteSpace(Username))
        {
            Message = LocalizationManager.Localizer["LoginFieldsEmpty"];
            return;
        }

        var options = new LoginOptions
        {
            Host = Host.Trim(),
            Port = Port,
            Protocol = Protocol,
            Basepath = Basepath,
            Username = Username.Trim(),
            Password = Password,
        };
        var result = await _clientService.LoginAsync(options);
        Message = LocalizationManager.Localizer["Login" + result];
        if (result == MqttLoginResult.Success)
            _loggedIn(options);
    }

    /// <summary>
    /// Fills the fields from remembered options.
    /// </summary>
    public void Fill(LoginOptions options)
    {
        Host = options.Host;
        Port = options.Port;
        Protocol = options.Protocol;
        Basepath = options.Basepath;
        Username = options.Username;
        Password = options.Password;
    }
}
