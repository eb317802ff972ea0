/*
 * Manages one MQTT v5 connection for a UI client. LoginAsync builds a fresh MQTTnet client for the
 * chosen transport and connects. On success it creates a message dispatcher and a
 * ServicesTopicHandler that tracks the services reporting on the broker, and re-raises the
 * handler's change and heartbeat events to this class's own subscribers. CreateControlXService
 * hands the shared dispatcher and client to per-service objects. A lost connection triggers up to
 * MaxAttempts reconnects with the options saved at login, while Logout and re-login tear the chain
 * down in reverse order.
 */
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Service.Interfaces;
using Microsoft.Extensions.Logging;
using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Formatter;

namespace Talneto.ControlX.UIClient.Service;

public class MqttClientService : IClientService
{
    private readonly ILogger<MqttClientService> _logger;
    private readonly ILoggerFactory _loggerFactory;
    /// <summary>
    /// Replaced on every LoginAsync; CreateControlXService and the reconnect handler both use
    /// whichever instance is current.
    /// </summary>
    private IMqttClient? _mqttClient;
    /// <summary>
    /// Options from the last login, kept so OnClientDisconnected can reconnect with the same host,
    /// transport and credentials.
    /// </summary>
    private MqttClientOptions? _connectionOptions;
    private const int MaxAttempts = 10;
    /// <summary>
    /// Counts reconnect attempts since the last successful connect; OnClientConnected resets it to
    /// 0.
    /// </summary>
    private int _attemptNumber;
    private LoginOptions? _loginOptions;
    /// <summary>
    /// The token passed to LoginAsync is reused for later reconnects and for the disconnect in
    /// LogoutCore, so cancelling it also affects those calls.
    /// </summary>
    private CancellationToken _cancellationToken;
    private bool _isClientRequestDisconnect;
    /// <summary>
    /// Created only after a successful connect, and shared with every service made by
    /// CreateControlXService.
    /// </summary>
    private MqttMessageDispatcher? _mqttDispatcher;
    private ServicesTopicHandler? _servicesTopicHandler;
    // Backing fields with change notification
    private bool _isLogined;
    private bool _isConnected;

    /// <summary>
    ///     Indicates whether the client is logged in.
    /// </summary>
    public bool IsLogined
    {
        get => _isLogined;
        // LoginedChanged is raised only on a real change: setting false while already false raises
        // nothing.
        private set
        {
            if (_isLogined != value)
            {
                _isLogined = value;
                RaiseLoginChanged(_isLogined);
            }
        }
    }

    /// <summary>
    ///     Indicates whether the client is connected to the MQTT broker.
    /// </summary>
    public bool IsConnected
    {
        get => _isConnected;
        // Same rule as IsLogined: ConnectedChanged fires only when the stored value flips.
        private set
        {
            if (_isConnected != value)
            {
                _isConnected = value;
                RaiseConnectedChanged(_isConnected);
            }
        }
    }

    public event EventHandler<bool>? LoginedChanged;
    public event EventHandler<bool>? ConnectedChanged;

    /// <summary>
    ///     Event handler can track heartbeat messages from the ControlX services.
    /// </summary>
    public event EventHandler<CollectionChangedEventArgs<ControlXServiceDescriptor>>? AvailableServicesChanged;

    /// <summary>
    ///     Raises when a service sends a heartbeat message indicating it is alive and functioning.
    /// </summary>
    public event EventHandler<ControlXServiceDescriptor>? HealthTimeChanged;

    /// <summary>
    ///     List of available ControlX services.
    /// </summary>
    public IReadOnlyList<ControlXServiceDescriptor> AvailableServices =>
        _servicesTopicHandler?.AvailableServices ?? Array.Empty<ControlXServiceDescriptor>();

    public MqttClientService(ILoggerFactory loggerFactory, ILogger<MqttClientService> logger)
    {
        _logger = logger;
        _loggerFactory = loggerFactory;
    }

    public async Task<ControlXService> CreateControlXService(string name)
    {
        // All three must hold. A login lost after exhausted reconnects leaves the dispatcher and
        // client set while IsLogined is false, so the flag check matters on its own.
        if (!IsLogined || _mqttDispatcher == null || _mqttClient == null)
        {
            throw new InvalidOperationException("Not logined to mqtt broker");
        }

        var logger = _loggerFactory.CreateLogger<ControlXService>();
        var service = new ControlXService(_mqttDispatcher, _mqttClient, logger);
        // Start is awaited before returning, so an exception from it reaches the caller instead of
        // the service being returned.
        await service.Start(name);
        return service;
    }

    public async Task Logout()
    {
        await LogoutCore("Logout");
    }

    private async Task LogoutCore(string reason)
    {
        // Does nothing unless a login has created both the client and the dispatcher.
        if (_mqttClient is not null && _mqttDispatcher is not null)
        {
            // The service topics are unsubscribed while the connection is still up, and the
            // handler is dropped so the next login builds a new one with fresh event wiring.
            if (_servicesTopicHandler != null)
            {
                _servicesTopicHandler.ServicesChanged -= OnServicesChanged;
                _servicesTopicHandler.HealthTimeChanged -= OnHealthTimeChanged;
                await _servicesTopicHandler.StopHandle();
                _servicesTopicHandler = null;
            }

            await _mqttDispatcher.Disconnect();
            // Handlers are detached before DisconnectAsync so this deliberate disconnect does not
            // reach OnClientDisconnected and start a reconnect.
            _mqttClient.ConnectedAsync -= OnClientConnected;
            _mqttClient.DisconnectedAsync -= OnClientDisconnected;
            var disconnectOptions = new MqttClientDisconnectOptionsBuilder()
                .WithReason(MqttClientDisconnectOptionsReason.NormalDisconnection)
                .WithReasonString($"{reason}")
                .Build();
            // The reason string is the caller's label, "Logout" or "Relogin", sent with a
            // normal-disconnection reason code.
            await _mqttClient.DisconnectAsync(disconnectOptions, _cancellationToken);
            // IsConnected is cleared before IsLogined, so ConnectedChanged(false) fires before
            // LoginedChanged(false).
            IsConnected = false;
            IsLogined = false;
        }
    }

    public async Task<MqttLoginResult> LoginAsync(LoginOptions options,
        CancellationToken cancellationToken = default)
    {
        // Stored for later reconnects and for LogoutCore, not only for this connect.
        _cancellationToken = cancellationToken;
        var loginResult = MqttLoginResult.Error;

        if (IsLogined)
        {
            // In any case, re-login, ensure new heartbeat handlers and event delegates are created
            IsLogined = false;
            _loginOptions = options;
            await LogoutCore("Relogin");
        }
        _loginOptions = options;

        _logger?.LogInformation("Login with '[{host}]'", options.Host);

        // A fresh client is made on every login. The previous client's handlers were already
        // removed in LogoutCore, so it is disposed.
        _mqttClient?.Dispose();
        _mqttClient = new MqttClientFactory().CreateMqttClient();

        // Clean start asks the broker to discard any earlier session, so subscriptions do not
        // carry over from a previous login; StartHandle makes them again.
        var builder = new MqttClientOptionsBuilder()
            .WithCleanStart()
            .WithCredentials(options.Username, options.Password)
            .WithProtocolVersion(MqttProtocolVersion.V500);

        switch (options.Protocol)
        {
            case MqttProtocols.Mqtt:
                builder.WithTcpServer(options.Host, options.Port);
                break;
            case MqttProtocols.Ws:
                builder.WithWebSocketServer(configure =>
                {
                    var path = $"ws://{options.Host}:{options.Port}/{options.Basepath}";
                    configure.WithUri(path);
                });
                break;
            case MqttProtocols.Mqtts:
                // TCP with TLS, limited to TLS 1.2.
                builder.WithTcpServer(options.Host, options.Port)
                    .WithTlsOptions(o =>
                    {
                        o.WithSslProtocols(System.Security.Authentication.SslProtocols.Tls12);
                    });
                break;
            default:
                // Thrown before connecting; the new client created above stays unconnected.
                throw new InvalidOperationException("Not supported protocol");
        }

        _connectionOptions = builder.Build();

        try
        {
            var response = await _mqttClient.ConnectAsync(_connectionOptions, _cancellationToken);
            // Only Success counts as logged in. The switch maps two known refusal codes and turns
            // every other code into Error.
            IsLogined = response.ResultCode == MqttClientConnectResultCode.Success;
            loginResult = response.ResultCode switch
            {
                MqttClientConnectResultCode.Success => MqttLoginResult.Success,
                MqttClientConnectResultCode.BadUserNameOrPassword => MqttLoginResult.BadUsernameOrPassword,
                MqttClientConnectResultCode.NotAuthorized => MqttLoginResult.NotAuthorized,
                _ => MqttLoginResult.Error
            };
        }
        catch (MqttCommunicationException)
        {
            // Network failures become Error. Exceptions of other types are not caught and reach
            // the caller.
            IsLogined = false;
            loginResult = MqttLoginResult.Error;
        }
        catch (TaskCanceledException)
        {
            // TaskCanceledException derives from OperationCanceledException, so both catches give
            // Canceled instead of throwing.
            IsLogined = false;
            loginResult = MqttLoginResult.Canceled;
        }
        catch (OperationCanceledException)
        {
            IsLogined = false;
            loginResult = MqttLoginResult.Canceled;
        }

        if (IsLogined)
        {
            // The first connect ran before OnClientConnected was attached, so the flag is read
            // from the client rather than left to that event.
            IsConnected = _mqttClient.IsConnected;
            _mqttClient.ConnectedAsync += OnClientConnected;
            _mqttClient.DisconnectedAsync += OnClientDisconnected;
            // Order matters. The dispatcher is connected before ServicesTopicHandler subscribes
            // through it, and the handler's events are attached before StartHandle so changes from
            // the first messages after subscribing are forwarded too.
            _mqttDispatcher = new MqttMessageDispatcher(_mqttClient);
            await _mqttDispatcher.Connect();
            _servicesTopicHandler = new ServicesTopicHandler(_mqttDispatcher!);
            _servicesTopicHandler.ServicesChanged += OnServicesChanged;
            _servicesTopicHandler.HealthTimeChanged += OnHealthTimeChanged;
            await _servicesTopicHandler.StartHandle();
        }

        // On failure, no dispatcher or handler is created for this attempt and the result says
        // why.
        return loginResult;
    }

    private void OnServicesChanged(object? sender, CollectionChangedEventArgs<ControlXServiceDescriptor> e)
    {
        // Only the log level differs per reason: adds and removals log at Information, updates at
        // Debug. Every change is forwarded unchanged.
        switch (e.Reason)
        {
            case CollectionChangedReason.Removed:
                _logger?.LogInformation("Service [{topic}] has been removed", e.OldItem?.Name);
                break;
            case CollectionChangedReason.Add:
                _logger?.LogInformation("Service [{topic}] has been added", e.NewItem?.Name);
                break;
            case CollectionChangedReason.Updated:
                _logger?.LogDebug("Service [{topic}] has been updated", e.NewItem?.Name);
                break;
        }

        // Subscribers receive this service as the sender, not the topic handler.
        AvailableServicesChanged?.Invoke(this, e);
    }

    private void OnHealthTimeChanged(object? sender, ControlXServiceDescriptor descriptor)
    {
        HealthTimeChanged?.Invoke(this, descriptor);
    }

    // Reconnect logic
    private async Task OnClientDisconnected(MqttClientDisconnectedEventArgs arg)
    {
        _logger?.LogWarning("Host {host} disconnect with {reason} - {reasonString}", _loginOptions?.Host,
            arg.Reason, arg.ReasonString);
        IsConnected = false;
        // Reconnects only while a client exists, no client-side disconnect was requested, and
        // fewer than MaxAttempts tries have run since the last successful connect. Example: with
        // _attemptNumber at 9 the tenth try is made; the next disconnect sees 10, skips
        // reconnecting and clears IsLogined.
        if (_mqttClient is not null && !_isClientRequestDisconnect && _attemptNumber < MaxAttempts)
        {
            _attemptNumber++;
            _logger?.LogInformation("Try connect with [{host}], attempt number: {number}", _loginOptions?.Host,
                _attemptNumber);
            if (_connectionOptions is not null && _mqttClient is not null)
            {
                // Reuses the login options and token; an exception from this connect is not caught
                // here.
                await _mqttClient.ConnectAsync(_connectionOptions, _cancellationToken);
            }
        }
        else
        {
            IsLogined = false;
        }
    }

    private Task OnClientConnected(MqttClientConnectedEventArgs arg)
    {
        IsConnected = true;
        // A successful connect resets the counter, so each new outage gets the full MaxAttempts.
        _attemptNumber = 0;
        _logger?.LogInformation("Connected with {host}", _loginOptions?.Host);
        return Task.CompletedTask;
    }

    #region Change notification helpers

    private void RaiseLoginChanged(bool isLogin)
    {
        LoginedChanged?.Invoke(this, isLogin);
    }

    private void RaiseConnectedChanged(bool isConnected)
    {
        ConnectedChanged?.Invoke(this, isConnected);
    }

    #endregion
}
