// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The loaded project: its info, its rasters and universes, and the live DMX data of a watched universe.
//   .../v1/state/project                 retained JSON ProjectDto (name, date, fps, totals, coordinates, description);
//                                        totals count the rasters, universes, footprint cells (lamps), scenarios
//                                        and devices, and it is re-published when one of them changes
//   .../ccx/project/coordinates/on       text -> Coordinates, project re-published
//   .../ccx/project/description/on       text -> Description, project re-published
//   .../ccx/project/lcad_info            retained gzip (ContentType "zip") of JSON ProjectComposeDto {Rasters, Universes};
//                                        each raster carries one lamp per footprint cell: raster 1 RGB lamps on
//                                        universe 1, raster 2 RGB lamps on universe 2, raster 3 white lamps on
//                                        universe 3 (universe 4 has none)
//   .../ccx/project/universes/<uid>/on   keep-alive from the client (about every second); while it keeps coming
//                                        (up to KeepAlive after the last one) the universe's 512 channel values
//                                        are published, not retained, as raw bytes on .../universes/<uid>/data
//                                        DataRate times per second, changing every frame.
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using MQTTnet;
using Talneto.ControlX.Data.ProjectDto;

namespace ControlXController;

public sealed class ProjectSimulation : IControllerComponent, IAsyncDisposable
{
    private const int DataRate = 5;
    private static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(3);

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private readonly GroupsSimulation _groups;
    private readonly DevicesSimulation _devices;
    private readonly ConcurrentDictionary<int, DateTimeOffset> _watched = new();
    private readonly SemaphoreSlim _publishGate = new(1, 1);
    private Task _dataLoop = Task.CompletedTask;
    private int _frame;

    public ProjectSimulation(ControllerLink link, HistoryLog history, GroupsSimulation groups, DevicesSimulation devices)
    {
        _link = link;
        _history = history;
        _groups = groups;
        _devices = devices;
        Project = new ProjectDto
        {
            Name = link.Options.ProjectName,
            Date = DateTime.Now.Date,
            Fps = 40,
            Coordinates = "50.0755,14.4378",
            Description = "Demo project of the controller stand-in",
        };
        groups.CountsChanged = PublishProjectAsync;
        devices.CountsChanged = PublishProjectAsync;
    }

    public ProjectDto Project { get; }

    public ProjectComposeDto Compose { get; } = new()
    {
        Rasters =
        [
            new RasterDto { Id = 1, Width = 8, Height = 4, Footprint = Cells(8, 4, (_, _) => true), Lamps = Lamps(1, 32, 1, Rgb) },
            new RasterDto { Id = 2, Width = 10, Height = 6, Footprint = Cells(10, 6, (c, r) => r == 0 || r == 5 || c == 0 || c == 9), Lamps = Lamps(101, 28, 2, Rgb) },
            new RasterDto { Id = 3, Width = 16, Height = 2, Footprint = Cells(16, 2, (c, r) => (c + r) % 2 == 0), Lamps = Lamps(201, 16, 3, [ControlXColorCodes.White]) },
        ],
        Universes = [new UniverseDto { UId = 1 }, new UniverseDto { UId = 2 }, new UniverseDto { UId = 3 }, new UniverseDto { UId = 4 }],
    };

    /// <summary>Universe ids whose data is being sent now.</summary>
    public IReadOnlyCollection<int> WatchedUniverses =>
        _watched.Where(w => DateTimeOffset.Now - w.Value <= KeepAlive).Select(w => w.Key).ToList();

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("ccx/project/coordinates/on", OnCoordinatesAsync);
        await _link.SubscribeAsync("ccx/project/description/on", OnDescriptionAsync);
        await _link.SubscribeAsync("ccx/project/universes/+/on", OnUniverseOnAsync);

        await _link.PublishZipAsync("ccx/project/lcad_info", JsonSerializer.Serialize(Compose, _link.Json));
        await PublishProjectAsync();
        _dataLoop = RunDataLoopAsync();
    }

    /// <summary>Recounts the totals and publishes the project retained on v1/state/project.</summary>
    public async Task PublishProjectAsync()
    {
        await _publishGate.WaitAsync();
        try
        {
            Project.TotalRasters = Compose.Rasters.Count;
            Project.TotalUniverses = Compose.Universes.Count;
            Project.TotalLamps = Compose.Rasters.Sum(r => r.Footprint?.Count ?? 0);
            Project.TotalScenarios = _groups.ScenarioCount;
            Project.TotalDevices = _devices.Devices.Count;
            await _link.PublishJsonAsync("v1/state/project", Project);
        }
        finally
        {
            _publishGate.Release();
        }
    }

    private async Task OnCoordinatesAsync(MqttApplicationMessage message)
    {
        Project.Coordinates = message.ConvertPayloadToString() ?? string.Empty;
        await PublishProjectAsync();
        await _history.InfoAsync("Project", $"Coordinates set to \"{Project.Coordinates}\"");
    }

    private async Task OnDescriptionAsync(MqttApplicationMessage message)
    {
        Project.Description = message.ConvertPayloadToString() ?? string.Empty;
        await PublishProjectAsync();
        await _history.InfoAsync("Project", "Description changed");
    }

    private Task OnUniverseOnAsync(MqttApplicationMessage message)
    {
        var segments = message.Topic.Split('/');
        if (int.TryParse(segments[^2], NumberStyles.Integer, CultureInfo.InvariantCulture, out var uid)
            && Compose.Universes.Any(u => u.UId == uid))
            _watched[uid] = DateTimeOffset.Now;
        return Task.CompletedTask;
    }

    private async Task RunDataLoopAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1.0 / DataRate));
        try
        {
            while (await timer.WaitForNextTickAsync(_link.Stopping))
            {
                _frame++;
                foreach (var (uid, lastSeen) in _watched)
                {
                    if (DateTimeOffset.Now - lastSeen > KeepAlive)
                    {
                        _watched.TryRemove(uid, out _);
                        continue;
                    }
                    await _link.PublishBytesAsync($"ccx/project/universes/{uid}/data", Frame(uid, _frame));
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex)
        {
            Console.Error.WriteLine($"ControlXController: universe data loop stopped: {ex.Message}");
        }
    }

    /// <summary>512 channel values: a saw pattern that moves along the universe each frame.</summary>
    private static byte[] Frame(int uid, int frame)
    {
        var data = new byte[512];
        for (var i = 0; i < data.Length; i++)
            data[i] = (byte)((i * 29 + frame * 16 + uid * 40) % 256);
        return data;
    }

    private static readonly List<ControlXColorCodes> Rgb = [ControlXColorCodes.Red, ControlXColorCodes.Green, ControlXColorCodes.Blue];

    /// <summary>count one-pixel lamps side by side on universe uid from address 0, ids from firstId.</summary>
    private static List<LampDto> Lamps(int firstId, int count, int uid, List<ControlXColorCodes> colors) =>
        Enumerable.Range(0, count).Select(i => new LampDto
        {
            Id = firstId + i, PixelsCount = 1, UniverseId = uid, Address = i * colors.Count, PixelColors = colors,
        }).ToList();

    /// <summary>Footprint values of the cells where used(column, row) holds: column in the low 16 bits, row above.</summary>
    private static List<int> Cells(int width, int height, Func<int, int, bool> used)
    {
        var cells = new List<int>();
        for (var row = 0; row < height; row++)
            for (var column = 0; column < width; column++)
                if (used(column, row))
                    cells.Add((row << 16) | column);
        return cells;
    }

    public async ValueTask DisposeAsync() => await _dataLoop;
}
