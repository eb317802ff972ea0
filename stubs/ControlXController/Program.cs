// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Usage: dotnet run --project stubs/ControlXController -- [--tcp-port 1883] [--ws-port 8083] [--user cx] [--password cx]
//        [--id hall] [--name "Main hall"]      (Ctrl+C stops it)
using System.Globalization;
using System.Runtime.InteropServices;
using ControlXController;

var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
for (var i = 0; i + 1 < args.Length; i += 2)
    values[args[i].TrimStart('-')] = args[i + 1];

string Arg(string name, string fallback) => values.TryGetValue(name, out var value) ? value : fallback;

var options = new ControllerOptions
{
    TcpPort = int.Parse(Arg("tcp-port", "1883"), CultureInfo.InvariantCulture),
    WsPort = int.Parse(Arg("ws-port", "8083"), CultureInfo.InvariantCulture),
    User = Arg("user", "cx"),
    Password = Arg("password", "cx"),
    ServiceId = Arg("id", "hall"),
    ServiceName = Arg("name", "Main hall"),
};

await using var host = await ControllerHost.StartAsync(options);
Console.WriteLine($"ControlX controller stand-in \"{options.ServiceName}\" (id {options.ServiceId})");
Console.WriteLine($"  MQTT TCP:       127.0.0.1:{host.TcpPort}");
Console.WriteLine($"  MQTT WebSocket: {host.WebSocketUri}");
Console.WriteLine($"  User: {options.User}  Password: {options.Password}");
Console.WriteLine("Press Ctrl+C to stop.");

var stopped = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) =>
{
    e.Cancel = true;
    stopped.TrySetResult();
};
using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
{
    context.Cancel = true;
    stopped.TrySetResult();
});
await stopped.Task;
Console.WriteLine("Stopping.");
