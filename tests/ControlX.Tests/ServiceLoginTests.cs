/*
 * Drives the MQTT client service directly, without view models, against the host's broker over TCP
 * and WebSocket. It covers login results, the available-service list, a created service's mirrored
 * state and setters, reconnection after the broker drops the client, and logout. It also covers a
 * service that first appears through an empty scheduler state message. Options builds the login
 * settings and picks the WebSocket port only for the Ws protocol. State arrives by subscription,
 * so assertions on it wait with TestWait.Until.
 */
using MQTTnet;
using MQTTnet.Server;
using Talneto.ControlX.UIClient.Service.Common;

namespace ControlX.Tests;

/// <summary>Log in, list services, open one and log out, through the real client against the stand-in.</summary>
public class ServiceLoginTests : StandInSession
{
    protected override Setup Prepare => Setup.Host;

    private LoginOptions Options(string password = "cx", MqttProtocols protocol = MqttProtocols.Mqtt) => new()
    {
        Host = "127.0.0.1",
        Port = protocol == MqttProtocols.Ws ? Host.WsPort : Host.TcpPort,
        Protocol = protocol,
        Basepath = "mqtt",
        Username = "cx",
        Password = password
    };

    [Fact]
    public async Task Login_over_tcp_lists_the_service_with_name_and_version()
    {
        Assert.Equal(MqttLoginResult.Success, await Client.LoginAsync(Options()));
        Assert.True(Client.IsLogined);

        // Name and version come in separately after the login, so the wait covers both.
        await TestWait.Until(() => Client.AvailableServices.Any(s => s.Name == "hall" && s.VersionControlX != null
                                                                      && s.ServiceName != null));
        var service = Client.AvailableServices.Single(s => s.Name == "hall");
        Assert.Equal("Main hall", service.ServiceName);
        Assert.Equal("1.0.0-standin", service.VersionControlX);
    }

    [Fact]
    public async Task Login_over_websocket_succeeds()
    {
        Assert.Equal(MqttLoginResult.Success, await Client.LoginAsync(Options(protocol: MqttProtocols.Ws)));
        await TestWait.Until(() => Client.AvailableServices.Any(s => s.Name == "hall"));
    }

    [Fact]
    public async Task Wrong_password_is_refused()
    {
        Assert.Equal(MqttLoginResult.BadUsernameOrPassword, await Client.LoginAsync(Options("wrong")));
        Assert.False(Client.IsLogined);
    }

    [Fact]
    public async Task Created_service_mirrors_state_and_setters_round_trip()
    {
        await Client.LoginAsync(Options());
        // Waits until the name, version and start time have all arrived on the created service.
        var service = await Client.CreateControlXService("hall");
        await TestWait.Until(() => service.ServiceName == "Main hall" && service.VersionControlX == "1.0.0-standin"
                                   && service.StartAt != null);

        string? renamed = null;
        // The event is hooked before the setter is called, so the change raised afterwards is
        // seen.
        service.ServiceNameChanged += (_, name) => renamed = name;
        await service.SetServiceName("Stage");
        await service.SetSchedulerState(true);
        await TestWait.Until(() => renamed == "Stage" && service.SchedulerState);
        Assert.Equal("Stage", service.ServiceName);
        await service.Stop();
    }

    [Fact]
    public async Task After_the_broker_drops_the_client_it_reconnects_and_the_mirror_follows_again()
    {
        await Client.LoginAsync(Options());
        var service = await Client.CreateControlXService("hall");
        await TestWait.Until(() => service.ServiceName == "Main hall");

        var dropped = false;
        // Records any disconnect reported while sessions are dropped; the wait then needs both the
        // drop and a new connection.
        Client.ConnectedChanged += (_, connected) => dropped |= !connected;
        // Every broker session whose id lacks that prefix is disconnected, including the tested
        // client's.
        foreach (var session in await Host.Broker.Server.GetClientsAsync())
            if (!session.Id.StartsWith("controlx-standin"))
                await session.DisconnectAsync(new MqttServerClientDisconnectOptions());
        await TestWait.Until(() => dropped && Client.IsConnected);

        // A setter called after reconnecting must still round-trip, showing that the mirror
        // follows the service again.
        await service.SetServiceName("Stage");
        await TestWait.Until(() => service.ServiceName == "Stage");
        await service.Stop();
    }

    [Fact]
    public async Task Logout_clears_the_service_list()
    {
        await Client.LoginAsync(Options());
        await TestWait.Until(() => Client.AvailableServices.Count > 0);

        await Client.Logout();

        Assert.False(Client.IsLogined);
        // Logout empties the service list at once, without any wait.
        Assert.Empty(Client.AvailableServices);
    }

    [Fact]
    public async Task An_empty_scheduler_state_of_an_unknown_service_lists_it_with_the_scheduler_off()
    {
        await Client.LoginAsync(Options());

        // Sends a message with no payload on an unknown service's scheduler state topic, through
        // the host's link client.
        await Host.Link.Client.PublishAsync(new MqttApplicationMessageBuilder().WithTopic("talneto/cx/spare/v1/state/scheduler").Build());

        await TestWait.Until(() => Client.AvailableServices.Any(s => s.Name == "spare"));
        // The empty state reads as the scheduler being off.
        Assert.False(Client.AvailableServices.Single(s => s.Name == "spare").SchedulerState);
    }
}
