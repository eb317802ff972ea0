/*
 * Checks MqttMessageDispatcher's topic-filter routing and handler self-unsubscription over a real
 * MQTTnet connection to a host started for each test. Setup connects an MQTT 5 client with the
 * test credentials and hands it to the dispatcher. Teardown disconnects the dispatcher before
 * disposing the client and then the host.
 */
using ControlXController;
using MQTTnet;
using Talneto.ControlX.Common.Mqtt;

namespace ControlX.Tests;

/// <summary>The dispatcher's routing rules, over a real connection to the stand-in broker.</summary>
public class MqttMessageDispatcherTests : IAsyncLifetime
{
    private ControllerHost _host = null!;
    private IMqttClient _client = null!;
    private MqttMessageDispatcher _dispatcher = null!;

    public async ValueTask InitializeAsync()
    {
        _host = await ControllerHost.StartAsync(new ControllerOptions());
        _client = new MqttClientFactory().CreateMqttClient();
        await _client.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", _host.TcpPort)
            .WithCredentials("cx", "cx").WithProtocolVersion(MQTTnet.Formatter.MqttProtocolVersion.V500).Build());
        _dispatcher = new MqttMessageDispatcher(_client);
        await _dispatcher.Connect();
    }

    public async ValueTask DisposeAsync()
    {
        await _dispatcher.Disconnect();
        _client.Dispose();
        await _host.DisposeAsync();
    }

    [Fact]
    public async Task Messages_reach_only_the_handlers_whose_filter_matches()
    {
        var got = new List<string>();
        // Handlers may run on other threads, so every access to the list takes a lock.
        var plus = await _dispatcher.Subscribe("t/+/x", (m, _) => { lock (got) got.Add("plus:" + m.Topic); return Task.CompletedTask; });
        var hash = await _dispatcher.Subscribe("t/#", (m, _) => { lock (got) got.Add("hash:" + m.Topic); return Task.CompletedTask; });
        // Subscription ids are non-zero and differ between subscriptions.
        Assert.NotEqual(0u, plus);
        Assert.NotEqual(plus, hash);

        await _dispatcher.PublishStringAsync("t/a/x", "1");
        await _dispatcher.PublishStringAsync("t/a/b/x", "2");
        // t/+/x matches only t/a/x, while t/# matches both topics, so three deliveries are
        // expected.
        await TestWait.Until(() => { lock (got) return got.Count == 3; });
        // A short pause lets any wrongly routed extra delivery arrive before the exact list is
        // checked. Sorting removes any dependence on delivery order.
        await Task.Delay(200);

        Assert.Equal(["hash:t/a/b/x", "hash:t/a/x", "plus:t/a/x"], got.Order().ToArray());
    }

    [Fact]
    public async Task A_handler_can_unsubscribe_itself_and_later_messages_skip_it()
    {
        var calls = 0;
        var others = 0;
        await _dispatcher.Subscribe("u/x", async (_, id) =>
        {
            calls++;
            await _dispatcher.Unsubscribe(id);
        });
        await _dispatcher.Subscribe("u/x", (_, _) => { others++; return Task.CompletedTask; });
        // Id 0 is never handed out, so this call must leave both handlers subscribed.
        await _dispatcher.Unsubscribe(0);

        await _dispatcher.PublishStringAsync("u/x", "1");
        await TestWait.Until(() => others == 1);
        await _dispatcher.PublishStringAsync("u/x", "2");
        await TestWait.Until(() => others == 2);

        Assert.Equal(1, calls);
    }
}
