// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The broker: one MQTTnet server reached over TCP and over WebSocket (path /mqtt), both on 127.0.0.1 only,
// hosted by Kestrel through MQTTnet.AspNetCore. One user name and password; retained messages stay in memory.
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using MQTTnet.AspNetCore;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace ControlXController;

public sealed class BrokerHost : IAsyncDisposable
{
    private readonly WebApplication _app;

    private BrokerHost(WebApplication app, MqttServer server, int tcpPort, int wsPort)
    {
        _app = app;
        Server = server;
        TcpPort = tcpPort;
        WsPort = wsPort;
    }

    public MqttServer Server { get; }
    public int TcpPort { get; }
    public int WsPort { get; }

    public static async Task<BrokerHost> StartAsync(int tcpPort, int wsPort, string user, string password)
    {
        ListenOptions? tcpListen = null;
        ListenOptions? wsListen = null;

        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [] });
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.ConfigureKestrel(kestrel =>
        {
            kestrel.Listen(IPAddress.Loopback, tcpPort, listen =>
            {
                tcpListen = listen;
                listen.UseMqtt();
            });
            kestrel.Listen(IPAddress.Loopback, wsPort, listen => wsListen = listen);
        });
        builder.Services.AddHostedMqttServer(options => options.WithoutDefaultEndpoint());
        builder.Services.AddMqttConnectionHandler();
        builder.Services.AddConnections();

        var app = builder.Build();
        app.UseWebSockets();
        app.MapMqtt("/mqtt");

        var server = app.Services.GetRequiredService<MqttServer>();
        server.ValidatingConnectionAsync += e =>
        {
            if (e.UserName != user || e.Password != password)
                e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
            return Task.CompletedTask;
        };

        await app.StartAsync();

        // The hosted MQTT server starts once the application has started; wait until it accepts clients.
        for (var i = 0; i < 100 && !server.IsStarted; i++)
            await Task.Delay(50);

        return new BrokerHost(app, server, tcpListen!.IPEndPoint!.Port, wsListen!.IPEndPoint!.Port);
    }

    public async ValueTask DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }
}
