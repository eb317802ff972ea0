/*
 * Runs project upload and archive download through a ControlXService created from the session's
 * Client, against the file exchange Host serves. Each test gets its own temporary folder, made
 * before the base session starts and removed after it is disposed. OpenAsync opens a service and,
 * for the default "hall" id, waits until the part size and timeout have arrived. The tests check
 * the order of upload events, the bytes Host received and the downloaded archive. They also check
 * that a download cancelled by either side, or one that fails to start, leaves the next download
 * free. Two tests build their own MQTT client, one to act as the sender and one to drop the
 * connection.
 */
using System.IO.Compression;
using Microsoft.Extensions.Logging.Abstractions;
using MQTTnet;
using MQTTnet.Formatter;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.MqttTools.MqttFileExchanger;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;

namespace ControlX.Tests;

/// <summary>Project upload and archive download through the real client against the stand-in.</summary>
public class FileExchangeTests : StandInSession
{
    /// <summary>
    /// A fresh GUID for each instance keeps the folders of separate tests apart.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "controlx-tests", Guid.NewGuid().ToString("N"));

    protected override Setup Prepare => Setup.Login;

    public override async ValueTask InitializeAsync()
    {
        // Created before base.InitializeAsync, so the folder exists by the time the session runs.
        Directory.CreateDirectory(_folder);
        await base.InitializeAsync();
    }

    public override async ValueTask DisposeAsync()
    {
        await base.DisposeAsync();
        // Removed only after the base session is disposed; passing true deletes the folder's
        // contents too.
        Directory.Delete(_folder, true);
    }

    private async Task<ControlXService> OpenAsync(string id = "hall")
    {
        var service = await Client.CreateControlXService(id);
        // Only the "hall" service waits for its settings; other ids return as soon as the service
        // exists.
        if (id == "hall")
            await TestWait.Until(() => service.PartSize != null && service.Timeout != null);
        return service;
    }

    [Fact]
    public async Task Import_reaches_the_stand_in_byte_for_byte_with_progress_and_a_finish_stage()
    {
        var service = await OpenAsync();
        // 1000-byte parts split the 2500-byte file into 1000, 1000 and 500 bytes, which gives the
        // three progress events 1/3, 2/3 and 3/3.
        await service.SetPartSize(1000);
        await TestWait.Until(() => service.PartSize == 1000);

        var bytes = new byte[2500];
        Random.Shared.NextBytes(bytes);
        var file = Path.Combine(_folder, "Gala show.cxp");
        await File.WriteAllBytesAsync(file, bytes);

        var events = new List<string>();
        var finished = false;
        service.UploadStarted += (_, _) => events.Add("started");
        service.UploadProgress += (_, e) => events.Add($"{e.CurrentPart}/{e.TotalParts}");
        service.UploadCompleted += (_, _) => events.Add("completed");
        // Using |= keeps the flag set once any message marks the finish stage.
        service.FileOperationDataReceived += (_, data) => finished |= data.IsFinish;

        await service.ImportNewProject(file);

        // The project takes the file name without its extension, "Gala show".
        await TestWait.Until(() => finished && service.CurrentProject?.Name == "Gala show");
        Assert.Equal(["started", "1/3", "2/3", "3/3", "completed"], events);
        // Host's copy equals the sent bytes and arrived as a "create" operation.
        Assert.Equal(bytes, await File.ReadAllBytesAsync(Host.FileExchange.ReceivedFile!));
        Assert.Equal("create", Host.FileExchange.ReceivedOperation);
        await service.Stop();
    }

    [Fact]
    public async Task Download_writes_the_archive_into_the_folder_with_progress_and_completion()
    {
        var service = await OpenAsync();
        bool started = false, completed = false;
        var progress = new List<UploadProgressArgs>();
        service.DownloadStarted += (_, _) => started = true;
        service.DownloadProgress += (_, e) => progress.Add(e);
        service.DownloadCompleted += (_, _) => completed = true;

        Assert.True(await service.StartDownload(_folder));

        await TestWait.Until(() => completed);
        Assert.True(started);
        // The last progress event reports every part as received.
        Assert.Equal(progress[^1].TotalParts, progress[^1].CurrentPart);
        // Single fails unless exactly one archive was written into the folder.
        using var archive = ZipFile.OpenRead(Directory.GetFiles(_folder, "*.zip").Single());
        Assert.Contains(archive.Entries, entry => entry.Name == "project.json");
        await service.Stop();
    }

    [Fact]
    public async Task CancelDownload_ends_a_running_download_and_a_later_one_completes()
    {
        var service = await OpenAsync();
        string? cancelled = null;
        var completed = false;
        service.DownloadCancelled += (_, reason) => cancelled = reason;
        service.DownloadCompleted += (_, _) => completed = true;

        Assert.True(await service.StartDownload(Path.Combine(_folder, "first")));
        // Cancelled right after starting. The assert follows without a wait, so the event has
        // already fired by the time the call returns.
        service.CancelDownload();
        Assert.NotNull(cancelled);

        // A second download into another folder starts and completes, so the cancelled one no
        // longer blocks it.
        Assert.True(await service.StartDownload(Path.Combine(_folder, "second")));
        await TestWait.Until(() => completed);
        Assert.Single(Directory.GetFiles(Path.Combine(_folder, "second"), "*.zip"));
        await service.Stop();
    }

    [Fact]
    public async Task A_download_the_sender_cancels_ends_with_DownloadCancelled_and_frees_the_next_one()
    {
        // The test plays a controller "ghost" that gives up after the first of three parts.
        var service = await OpenAsync("ghost");
        string? cancelled = null;
        service.DownloadCancelled += (_, reason) => cancelled = reason;

        // A separate client on Host's broker, with the same credentials and MQTT 5, acts as the
        // sender.
        using var sender = new MqttClientFactory().CreateMqttClient();
        await sender.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", Host.TcpPort)
            .WithCredentials("cx", "cx").WithProtocolVersion(MqttProtocolVersion.V500).Build());
        // Continuations run asynchronously, so the code awaiting the topic does not run inside the
        // message handler.
        var request = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        sender.ApplicationMessageReceivedAsync += e =>
        {
            // The payload on this topic becomes the uploader's root topic below.
            if (e.ApplicationMessage.Topic == "talneto/cx/ghost/v1/state/on")
                request.TrySetResult(e.ApplicationMessage.ConvertPayloadToString());
            return Task.CompletedTask;
        };
        await sender.SubscribeAsync("talneto/cx/ghost/v1/state/on");

        var file = Path.Combine(_folder, "ghost.zip");
        // Only the length matters here: 300 bytes sent in parts of 100.
        await File.WriteAllBytesAsync(file, new byte[300]);
        // The download is started before the sender uploads anything.
        Assert.True(await service.StartDownload(Path.Combine(_folder, "in")));

        using var cancel = new CancellationTokenSource();
        var uploader = new MqttFileUploaderBuilder(sender).WithRootTopic(await request.Task.WaitAsync(TimeSpan.FromSeconds(5)))
            .WithPartSize(100).WithTimeout(TimeSpan.FromSeconds(5)).Build();
        // The first progress event cancels the token, so UploadFile returns false partway through
        // the file.
        uploader.UploadFileProgress += (_, _) => cancel.Cancel();
        Assert.False(await uploader.UploadFile(file, "download", cancel.Token));

        // The service sees the sender give up and raises DownloadCancelled.
        await TestWait.Until(() => cancelled != null);
        // A new download starts again, showing the abandoned one was released; it is then
        // cancelled so nothing stays running.
        Assert.True(await service.StartDownload(Path.Combine(_folder, "in")));
        service.CancelDownload();
        await service.Stop();
        await sender.DisconnectAsync();
    }

    [Fact]
    public async Task A_download_that_cannot_start_while_disconnected_leaves_the_next_one_free()
    {
        // The service is built by hand on its own client, so the test can disconnect exactly that
        // client.
        var options = new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", Host.TcpPort)
            .WithCredentials("cx", "cx").WithProtocolVersion(MqttProtocolVersion.V500).Build();
        using var client = new MqttClientFactory().CreateMqttClient();
        await client.ConnectAsync(options);
        var dispatcher = new MqttMessageDispatcher(client);
        // The dispatcher connects before the service starts on it.
        await dispatcher.Connect();
        var service = new ControlXService(dispatcher, client, NullLogger<ControlXService>.Instance);
        await service.Start("hall");
        var completed = false;
        service.DownloadCompleted += (_, _) => completed = true;

        await client.DisconnectAsync();
        // With the client disconnected, the download cannot start and StartDownload returns false.
        Assert.False(await service.StartDownload(_folder));

        await client.ConnectAsync(options);
        // After the same client reconnects, a download starts and completes, so the failed start
        // left nothing held.
        Assert.True(await service.StartDownload(_folder));
        await TestWait.Until(() => completed);
        await service.Stop();
    }
}
