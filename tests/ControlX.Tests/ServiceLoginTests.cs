using ControlXController;
using Microsoft.Extensions.Logging.Abstractions;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common;

namespace ControlX.Tests;

/// <summary>Log in, list services, open one and log out, through the real client against the stand-in.</summary>
public class ServiceLoginTests : IAsyncLifetime
{
    private ControllerHost _host = null!;
    private readonly MqttClientService _client =
        new(NullLoggerFactory.Instance, NullLogger<MqttClientService>.Instance);

    public async ValueTask InitializeAsync() =>
        _host = await ControllerHost.StartAsync(new ControllerOptions());

    public async ValueTask DisposeAsync()
    {
        await _client.Logout();
        await _host.DisposeAsync();
    }

    private LoginOptions Options(string password = "cx", MqttProtocols protocol = MqttProtocols.Mqtt) => new()
    {
        Host = "127.0.0.1",
        Port = protocol == MqttProtocols.Ws ? _host.WsPort : _host.TcpPort,
        Protocol = protocol,
        Basepath = "mqtt",
        Username = "cx",
        Password = password
    };

    [Fact]
    public async Task Login_over_tcp_lists_the_service_with_name_and_version()
    {
        Assert.Equal(MqttLoginResult.Success, await _client.LoginAsync(Options()));
        Assert.True(_client.IsLogined);

        await TestWait.Until(() => _client.AvailableServices.Any(s => s.Name == "hall" && s.VersionControlX != null
                                                                      && s.ServiceName != null));
        var service = _client.AvailableServices.Single(s => s.Name == "hall");
        Assert.Equal("Main hall", service.ServiceName);
        Assert.Equal("1.0.0-standin", service.VersionControlX);
    }

    [Fact]
    public async Task Login_over_websocket_succeeds()
    {
        Assert.Equal(MqttLoginResult.Success, await _client.LoginAsync(Options(protocol: MqttProtocols.Ws)));
        await TestWait.Until(() => _client.AvailableServices.Any(s => s.Name == "hall"));
    }

    [Fact]
    public async Task Wrong_password_is_refused()
    {
        Assert.Equal(MqttLoginResult.BadUsernameOrPassword, await _client.LoginAsync(Options("wrong")));
        Assert.False(_client.IsLogined);
    }

    [Fact]
    public async Task Created_service_mirrors_state_and_setters_round_trip()
    {
        await _client.LoginAsync(Options());
        var service = await _client.CreateControlXService("hall");
        await TestWait.Until(() => service.ServiceName == "Main hall" && service.VersionControlX == "1.0.0-standin"
                                   && service.StartAt != null);

        string? renamed = null;
        service.ServiceNameChanged += (_, name) => renamed = name;
        await service.SetServiceName("Stage");
        await service.SetSchedulerState(true);
        await TestWait.Until(() => renamed == "Stage" && service.SchedulerState);
        Assert.Equal("Stage", service.ServiceName);
        await service.Stop();
    }

    [Fact]
    public async Task Logout_clears_the_service_list()
    {
        await _client.LoginAsync(Options());
        await TestWait.Until(() => _client.AvailableServices.Count > 0);

        await _client.Logout();

        Assert.False(_client.IsLogined);
        Assert.Empty(_client.AvailableServices);
    }
}
