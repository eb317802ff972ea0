// Stand-in for the ControlX controller service and its MQTT broker, used for running and testing the client.
// The controller's message history. Every area records one entry per command it handles (streams such as the
// universe keep-alive and service-mode frames are not recorded). Published retained:
//   .../ccx/history       gzip (ContentType "zip") of JSON List<HistoryMessageDto>, the whole history
//   .../ccx/history/last  plain JSON HistoryMessageDto, the newest entry (the status bar's last message)
using System.Text.Json;
using Talneto.ControlX.Data.ServiceDto;

namespace ControlXController;

public sealed class HistoryLog : IControllerComponent
{
    public const string Info = "Info";
    public const string Warning = "Warning";
    public const string Error = "Error";

    /// <summary>Entries kept; older ones are dropped.</summary>
    private const int MaxEntries = 500;

    private readonly ControllerLink _link;
    private readonly List<HistoryMessageDto> _messages = [];

    public HistoryLog(ControllerLink link)
    {
        _link = link;
    }

    public IReadOnlyList<HistoryMessageDto> Messages
    {
        get
        {
            lock (_messages)
                return _messages.ToList();
        }
    }

    public async Task StartAsync()
    {
        await AddAsync(Info, "Service", $"Service \"{_link.Options.ServiceName}\" started, project \"{_link.Options.ProjectName}\" loaded");
        await AddAsync(Warning, "Art-Net", "No Art-Net node answered the poll on start");
    }

    public async Task AddAsync(string type, string source, string message)
    {
        var entry = new HistoryMessageDto { Type = type, Time = DateTimeOffset.Now, Source = source, Message = message };
        string all;
        lock (_messages)
        {
            _messages.Add(entry);
            if (_messages.Count > MaxEntries)
                _messages.RemoveAt(0);
            all = JsonSerializer.Serialize(_messages, _link.Json);
        }

        await _link.PublishZipAsync("ccx/history", all);
        await _link.PublishJsonAsync("ccx/history/last", entry);
    }

    public Task InfoAsync(string source, string message) => AddAsync(Info, source, message);

    public Task WarningAsync(string source, string message) => AddAsync(Warning, source, message);
}
