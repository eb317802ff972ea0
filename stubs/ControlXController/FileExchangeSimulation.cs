// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// Project upload and archive download, with the project's own file exchanger (framing: see
// Talneto.ControlX.MqttTools.MqttFileExchanger.MqttFileUploader):
//   .../v1/state/upload/uploadrequest  RPC from the client, payload = a guid. The stand-in starts its MqttFileDownloader
//                                      on .../v1/state/upload/<guid> (into its temp folder), then answers
//                                      {"Result":true} on the request's ResponseTopic (correlation data copied);
//                                      a payload that is not a guid is answered {"Result":false}.
//   .../v1/state/upload/<guid>/stage   JSON FileOperationData, not retained: {"IsFinish":false} when the file starts,
//                                      {"IsFinish":true} once it is applied, or dropped (cancel or timeout). The client
//                                      subscribes this topic before it sends <root>/start, so it misses none of them.
//   Applying (create, update and restore alike): the file is kept (ReceivedFile); the project name becomes the file
//   name without extension, re-published on .../v1/state/projectname and inside .../v1/state/project.
//   .../v1/state/on                    payload = a root topic: a zip archive <project name>.zip (project.json = the
//                                      current ProjectDto, plus the last received project file) is sent there with
//                                      the project's own MqttFileUploader, operation "download".
// The received files and the archives live under a temp folder that is deleted when the stand-in stops.
using System.IO.Compression;
using System.Text.Json;
using MQTTnet;
using MQTTnet.Protocol;
using Talneto.ControlX.Common.Mqtt.MqttFileExchanger;
using Talneto.ControlX.MqttTools.MqttFileExchanger;

namespace ControlXController;

public sealed class FileExchangeSimulation : IControllerComponent, IAsyncDisposable
{
    private const int ArchivePartSize = 65536;
    private static readonly TimeSpan PartTimeout = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan AckTimeout = TimeSpan.FromSeconds(5);

    private readonly ControllerLink _link;
    private readonly HistoryLog _history;
    private readonly ProjectSimulation _project;
    private readonly string _folder;

    public FileExchangeSimulation(ControllerLink link, HistoryLog history, ProjectSimulation project)
    {
        _link = link;
        _history = history;
        _project = project;
        _folder = Path.Combine(Path.GetTempPath(), "controlx-standin", $"{link.Options.ServiceId}-{Guid.NewGuid():N}");
    }

    /// <summary>Full path of the last project file received and applied, or null.</summary>
    public string? ReceivedFile { get; private set; }

    /// <summary>Operation sent with the last received file: create, update or restore.</summary>
    public string? ReceivedOperation { get; private set; }

    public async Task StartAsync()
    {
        await _link.SubscribeAsync("v1/state/upload/uploadrequest", OnUploadRequestAsync);
        await _link.SubscribeAsync("v1/state/on", OnDownloadRequestAsync);
    }

    private async Task OnUploadRequestAsync(MqttApplicationMessage message)
    {
        var payload = message.ConvertPayloadToString();
        var accepted = Guid.TryParse(payload, out var guid);
        if (accepted)
        {
            var id = guid.ToString();
            var downloader = new MqttFileDownloaderBuilder(_link.Client)
                .WithRootTopic(_link.Topic($"v1/state/upload/{id}"))
                .WithFolder(Path.Combine(_folder, id))
                .WithTimeout(PartTimeout)
                .Build();
            // Raised inside the downloader's message handler: the publishes run beside it.
            downloader.DownloadStarted += (_, _) => Run(() => PublishStageAsync(id, false));
            downloader.DownloadCompleted += (_, e) => Run(() => ApplyAsync(id, e));
            downloader.DownloadCancelled += (_, reason) => Run(async () =>
            {
                await _history.WarningAsync("Project", $"Project upload dropped: {reason}");
                await PublishStageAsync(id, true);
            });
            await downloader.Listen();
        }

        if (message.ResponseTopic is null)
            return;
        await _link.PublishAsync(new MqttApplicationMessageBuilder()
            .WithTopic(message.ResponseTopic)
            .WithPayload(JsonSerializer.Serialize(new RequestOperationResult { Result = accepted }, ROPSerializationContext.Default.RequestOperationResult))
            .WithCorrelationData(message.CorrelationData)
            .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce)
            .Build());
    }

    private async Task ApplyAsync(string id, MqttDownloadCompletedArgs e)
    {
        ReceivedFile = e.FilePath;
        ReceivedOperation = e.Operation;
        var name = Path.GetFileNameWithoutExtension(e.FilePath);
        _project.Project.Name = name;
        _project.Project.Date = DateTime.Now;
        await _link.PublishAsync("v1/state/projectname", name);
        await _project.PublishProjectAsync();
        await _history.InfoAsync("Project", $"Project \"{name}\" applied ({e.Operation}) from {Path.GetFileName(e.FilePath)}");
        await PublishStageAsync(id, true);
    }

    private Task PublishStageAsync(string id, bool isFinish) =>
        _link.PublishJsonAsync($"v1/state/upload/{id}/stage", new FileOperationData { IsFinish = isFinish }, retain: false);

    private Task OnDownloadRequestAsync(MqttApplicationMessage message)
    {
        var root = message.ConvertPayloadToString();
        // Not awaited here: the uploader waits for acknowledgements that this connection's message loop delivers.
        if (!string.IsNullOrEmpty(root))
            Run(() => SendArchiveAsync(root));
        return Task.CompletedTask;
    }

    private async Task SendArchiveAsync(string root)
    {
        var folder = Path.Combine(_folder, $"archive-{Guid.NewGuid():N}");
        Directory.CreateDirectory(folder);
        var file = Path.Combine(folder, $"{string.Concat(_project.Project.Name.Split(Path.GetInvalidFileNameChars()))}.zip");
        using (var zip = ZipFile.Open(file, ZipArchiveMode.Create))
        {
            await using (var writer = new StreamWriter(zip.CreateEntry("project.json").Open()))
                await writer.WriteAsync(JsonSerializer.Serialize(_project.Project, _link.Json));
            if (ReceivedFile is { } received)
                zip.CreateEntryFromFile(received, Path.GetFileName(received));
        }

        var uploader = new MqttFileUploaderBuilder(_link.Client)
            .WithRootTopic(root)
            .WithPartSize(ArchivePartSize)
            .WithTimeout(AckTimeout)
            .Build();
        var sent = await uploader.UploadFile(file, "download", _link.Stopping);
        Directory.Delete(folder, true);
        if (sent)
            await _history.InfoAsync("Project", $"Project archive {Path.GetFileName(file)} sent");
        else
            await _history.WarningAsync("Project", $"Project archive {Path.GetFileName(file)} not sent: the receiver did not answer");
    }

    private void Run(Func<Task> work) => _ = Task.Run(async () =>
    {
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            if (!_link.Stopping.IsCancellationRequested)
                Console.Error.WriteLine($"ControlXController: file exchange: {ex.Message}");
        }
    });

    public ValueTask DisposeAsync()
    {
        if (Directory.Exists(_folder))
            Directory.Delete(_folder, true);
        return ValueTask.CompletedTask;
    }
}
