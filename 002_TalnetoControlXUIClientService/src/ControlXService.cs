/*
 * Gives a UI client access to one controller service over MQTT. It builds eight sub-services on a
 * shared dispatcher and serializer options, exposes their state as properties and re-raises their
 * change events under its own name. Start records the service name, starts every sub-service,
 * attaches the forwarding handlers and then connects the command RPC topic; Stop detaches the
 * handlers and stops the sub-services. Project files go up through an RPC upload request followed
 * by a chunked file upload, whose stages come back on a separate topic. A project archive comes
 * down by publishing a unique topic that a listening downloader then receives on.
 */
using System.Text;
using System.Text.Json;

using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Common.Mqtt.MqttFileExchanger;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Data;
using Talneto.ControlX.Data.MultiplayerDto;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.MqttTools.MqttFileExchanger;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Service.Subservices;

using Microsoft.Extensions.Logging;

using MQTTnet;
using MQTTnet.Exceptions;
using MQTTnet.Extensions.Rpc;
using MQTTnet.Protocol;

namespace Talneto.ControlX.UIClient.Service;

public class ControlXService
{
    /// <summary>
    /// Default upload part size, 1,048,576 (1024 × 1024), used only when the settings sub-service
    /// has no PartSize.
    /// </summary>
    private const int UploadPartSize = 1048576;
    /// <summary>
    /// Operation strings passed to the uploader with the file: ImportNewProject sends CreateNew,
    /// UpdateProject sends UpdateExist and RestoreProject sends RestoreControlX.
    /// </summary>
    private const string CreateNew = "create";
    private const string UpdateExist = "update";
    private const string RestoreControlX = "restore";
    /// <summary>
    /// Topic templates filled as {0} = "talneto/cx" and {1} = service id; with service "hall" these
    /// give "talneto/cx/hall/v1/state/on" and "talneto/cx/hall/v1/state/upload", and the stage
    /// template adds the upload GUID before "/stage".
    /// </summary>
    private const string DownloadOnTopic = "{0}/{1}/v1/state/on";
    private const string UploadOnTopic = "{0}/{1}/v1/state/upload";
    private const string UploadFileOperationStage = "{0}/{1}/v1/state/upload/{2}/stage";
    /// <summary>
    /// Used as a System.Threading.Timer due time in milliseconds, so 50 seconds; it bounds only the
    /// wait for the download to start, since OnDownloadStarted disarms the timer.
    /// </summary>
    private const int DownloadTimeout = 50000;

    /// <summary>
    /// Each sub-service owns one area of the controller's state and commands; all are created in
    /// the constructor and live as long as this object.
    /// </summary>
    private readonly ProjectEntitiesService _projectEntities;
    private readonly StateService _stateService;
    private readonly SchedulerService _schedulerService;
    private readonly CommandProxyService _commandProxyService;
    private readonly ServiceSettingsService _serviceSettingsService;
    private readonly HistoryService _historyService;
    private readonly ServiceModeService _serviceModeService;
    private readonly ActionService _actionService;

    private readonly IMqttClient _mqttClient;
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly ILogger<ControlXService> _logger;

    /// <summary>
    /// Non-null only while an upload is running; the local completion handler in Upload sets it
    /// back to null.
    /// </summary>
    private MqttFileUploader? _mqttFileUploader;
    /// <summary>
    /// Non-null means a download is in progress: StartDownload refuses a second one, and every
    /// completion, cancel or timeout path resets it to null.
    /// </summary>
    private MqttFileDownloader? _mqttFileDownloader;

    /// <summary>
    /// Created on the first download and reused afterwards; re-armed by StartDownload and disarmed
    /// with -1 once a download starts, completes or times out.
    /// </summary>
    private Timer? _downloadTimer;
    /// <summary>
    /// Empty until Start runs, so topics built before Start would hold an empty segment, such as
    /// "talneto/cx//v1/state/upload".
    /// </summary>
    private string _serviceId = string.Empty;

    /// <summary>
    /// Source-generated serializer context shared by all sub-services and used for the upload stage
    /// messages.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        TypeInfoResolver = ControlXDTOSerizationContext.Default
    };

    /// <summary>
    /// Used only to read the RequestOperationResult returned by the upload RPC request.
    /// </summary>
    private readonly JsonSerializerOptions _ropJso = new()
    {
        TypeInfoResolver = ROPSerializationContext.Default
    };

    /// <summary>
    /// The properties below read straight from the sub-services and hold no copy here, so each read
    /// reflects the sub-service at that moment.
    /// </summary>
    public IReadOnlyList<DmxGroupDto> GroupsV2 => _actionService.Groups;

    public string? ServiceName => _stateService.ServiceName;
    public DmxPlayerState MultiplayerState => _stateService.MultiplayerState;
    public bool SchedulerState => _stateService.SchedulerState;
    public bool BusyState => _stateService.BusyState;
    public string? VersionControlX => _stateService.VersionControlX;
    public LicenseInfoDto? LicenseInfo => _stateService.LicenseInfo;
    public HardwareInfoDto? HardwareInfo => _stateService.HardwareInfo;
    public DateTimeOffset? StartAt => _stateService.StartAt;
    public ProjectDto? CurrentProject => _stateService.CurrentProject;
    public IList<RasterDto> Rasters => _projectEntities.Rasters;
    public IList<UniverseDto> Universes => _projectEntities.Universes;
    public IList<DeviceDto> Devices => _projectEntities.Devices;

    public IReadOnlyList<JobDto> Jobs => _schedulerService.Jobs;
    public List<TimeTriggerDto> CurrentTriggers => _schedulerService.CurrentTriggers;
    public List<TimeTriggerDto> HistoryTriggers => _schedulerService.HistoryTriggers;

    public bool UseArtNetSync => _serviceSettingsService.UseArtNetSync;
    public bool UseArtNetBroadcast => _serviceSettingsService.UseArtNetBroadcast;
    public string ArtNetIpAddress => _serviceSettingsService.ArtNetIpAddress;
    public int? PartSize => _serviceSettingsService.PartSize;
    public int? Timeout => _serviceSettingsService.Timeout;
    public List<LanInfoDto> AvailableIp => _serviceSettingsService.AvailableIp;
    public List<HistoryMessageDto> HistoryMessages => _historyService.HistoryMessages;

    /// <summary>
    /// Events below are re-raised from the matching sub-service events by the handlers attached in
    /// Start; nothing is forwarded before Start or after Stop.
    /// </summary>
    public event EventHandler<CollectionChangedEventArgs<DmxPlayerTaskDto>>? ActionsChanged;
    public event EventHandler<CollectionChangedEventArgs<DmxGroupDto>>? GroupsV2Changed;
    public event EventHandler<DmxPlayerState>? MultiplayerStateChanged;
    public event EventHandler<bool>? SchedulerStateChanged;
    public event EventHandler<bool>? BusyStateChanged;
    public event EventHandler<StateHealthEventArgs>? StateHealthChanged;
    public event EventHandler<string>? VersionChanged;
    public event EventHandler<LicenseInfoDto>? LicenseInfoChanged;
    public event EventHandler<HardwareInfoDto>? HardwareInfoChanged;
    public event EventHandler<string>? ServiceNameChanged;
    public event EventHandler<ProjectDto?>? ProjectsChanged;
    public event EventHandler<CollectionChangedEventArgs<RasterDto>>? RastersChanged;
    public event EventHandler<CollectionChangedEventArgs<UniverseDto>>? UniversesChanged;
    public event EventHandler<CollectionChangedEventArgs<DeviceDto>>? DevicesChanged;
    public event EventHandler<UniverseDataEventArgs>? UniversesDataReceived;
    public event EventHandler<CollectionChangedEventArgs<JobDto>>? JobsChanged;
    public event EventHandler<List<TimeTriggerDto>>? CurrentTriggersChanged;
    public event EventHandler<List<TimeTriggerDto>>? HistoryTriggersChanged;
    public event EventHandler? UploadStarted;
    public event EventHandler<UploadProgressArgs>? UploadProgress;
    public event EventHandler? UploadCompleted;
    public event EventHandler<FileOperationData>? FileOperationDataReceived;
    public event EventHandler? DownloadStarted;
    public event EventHandler? DownloadCompleted;
    public event EventHandler<string>? DownloadCancelled;
    public event EventHandler<UploadProgressArgs>? DownloadProgress;

    public event EventHandler<bool>? UseArtNetSyncChanged;
    public event EventHandler<bool>? UseArtNetBroadcastChanged;
    public event EventHandler<string>? ArtNetIpAddressChanged;
    public event EventHandler<List<LanInfoDto>>? AvailableIpChanged;
    public event EventHandler<int?>? PartSizeChanged;
    public event EventHandler<int?>? TimeoutChanged;
    public event EventHandler<List<HistoryMessageDto>>? HistoryMessagesChanged;
    public event EventHandler<HistoryMessageDto>? HistoryLastMessageReceived;

    public event EventHandler<byte[]>? ServiceDataReceived;

    /// <summary>
    /// All three arguments are required. Field initializers run before this body, so
    /// _jsonSerializerOptions already exists when it is handed to every sub-service.
    /// </summary>
    public ControlXService(MqttMessageDispatcher messageDispatcher, IMqttClient mqttClient, ILogger<ControlXService> logger)
    {
        _messageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
        _mqttClient = mqttClient ?? throw new ArgumentNullException(nameof(mqttClient));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _projectEntities = new ProjectEntitiesService(_messageDispatcher, _jsonSerializerOptions);
        _stateService = new StateService(_messageDispatcher, _jsonSerializerOptions, _logger);
        _schedulerService = new SchedulerService(_messageDispatcher, _jsonSerializerOptions, _logger);
        _serviceSettingsService = new ServiceSettingsService(_messageDispatcher, _jsonSerializerOptions, _logger);
        _historyService = new HistoryService(_messageDispatcher, _jsonSerializerOptions);
        _commandProxyService = new CommandProxyService(_messageDispatcher, _jsonSerializerOptions, _logger);
        _serviceModeService = new ServiceModeService(_messageDispatcher, _jsonSerializerOptions, _logger);
        _actionService = new ActionService(_messageDispatcher, _jsonSerializerOptions, _logger);
    }

    /// <summary>
    /// An empty name is rejected as well as null. Calling Start twice without Stop would attach
    /// each handler again and forward every event twice.
    /// </summary>
    public async Task Start(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        _serviceId = name;
        _logger.LogInformation("Start service with name [{name}]", _serviceId);

        // The sub-services start one after another, and handlers are attached only after the last
        // Start, so anything a sub-service raises while starting is not forwarded.
        await _projectEntities.Start(_serviceId);
        await _actionService.Start(_serviceId);
        await _stateService.Start(_serviceId);
        await _schedulerService.Start(_serviceId);
        await _serviceSettingsService.Start(_serviceId);
        await _historyService.Start(_serviceId);
        await _commandProxyService.Start(_serviceId);
        await _serviceModeService.Start(_serviceId);

        // проекты / сущности проекта
        _projectEntities.RastersChanged += OnRasterChanged;
        _projectEntities.UniversesChanged += OnUniversesChanged;
        _projectEntities.UniverseDataReceived += OnUniverseDataReceived;
        _projectEntities.DevicesChanged += OnDevicesChanged;

        // действия и группы
        _actionService.ActionsChanged += OnActionsChanged;
        _actionService.GroupsChanged += OnGroupsChanged;

        // состояние сервиса
        _stateService.ProjectsChanged += OnProjectChanged;
        _stateService.MultiplayerStateChanged += OnMultiplayerStateChanged;
        _stateService.SchedulerStateChanged += OnSchedulerStateChanged;
        _stateService.BusyStateChanged += OnBusyStateChanged;
        _stateService.StateHealthChanged += OnStateHealthChanged;
        _stateService.VersionChanged += OnVersionChanged;
        _stateService.LicenseInfoChanged += OnLicenseInfoChanged;
        _stateService.HardwareInfoChanged += OnHardwareInfoChanged;
        _stateService.ServiceNameChanged += OnServiceNameChanged;

        // расписание
        _schedulerService.JobsChanged += OnJobsChanged;
        _schedulerService.CurrentTriggersChanged += OnCurrentTriggersChanged;
        _schedulerService.HistoryTriggersChanged += OnHistoryTriggersChanged;

        // настройки сервиса
        _serviceSettingsService.UseArtNetSyncChanged += OnUseArtNetSyncChanged;
        _serviceSettingsService.UseArtNetBroadcastChanged += OnUseArtNetBroadcastChanged;
        _serviceSettingsService.ArtNetIpAddressChanged += OnArtNetIpChanged;
        _serviceSettingsService.AvailableIpChanged += OnAvailableIpChanged;
        _serviceSettingsService.TimeoutChanged += OnTimeoutChanged;
        _serviceSettingsService.PartSizeChanged += OnPartSizeChanged;

        // история
        _historyService.HistoryMessageReceived += OnHistoryMessageChanged;
        _historyService.HistoryLastMessageReceived += OnHistoryLastMessageReceived;

        // сервисный режим
        _serviceModeService.ServiceDataReceived += OnServiceDataReceived;

        // With name "hall" the command topic is "talneto/cx/hall/ccx". It is connected only after
        // all sub-services have started.
        string commandTopic = string.Format("{0}/{1}/ccx", "talneto/cx", name);
        await _messageDispatcher.ConnectRpc(commandTopic);
    }

    public async Task Stop()
    {
        // Handlers are detached first so that nothing is forwarded while the sub-services shut
        // down; _serviceId keeps its value after Stop.
        _logger.LogInformation("Stop: service [{name}]", _serviceId);

        // проекты / сущности проекта
        _projectEntities.RastersChanged -= OnRasterChanged;
        _projectEntities.UniversesChanged -= OnUniversesChanged;
        _projectEntities.DevicesChanged -= OnDevicesChanged;
        _projectEntities.UniverseDataReceived -= OnUniverseDataReceived;

        // действия и группы
        _actionService.ActionsChanged -= OnActionsChanged;
        _actionService.GroupsChanged -= OnGroupsChanged;

        // состояние сервиса
        _stateService.ProjectsChanged -= OnProjectChanged;
        _stateService.MultiplayerStateChanged -= OnMultiplayerStateChanged;
        _stateService.SchedulerStateChanged -= OnSchedulerStateChanged;
        _stateService.BusyStateChanged -= OnBusyStateChanged;
        _stateService.StateHealthChanged -= OnStateHealthChanged;
        _stateService.VersionChanged -= OnVersionChanged;
        _stateService.LicenseInfoChanged -= OnLicenseInfoChanged;
        _stateService.HardwareInfoChanged -= OnHardwareInfoChanged;
        _stateService.ServiceNameChanged -= OnServiceNameChanged;

        // расписание
        _schedulerService.JobsChanged -= OnJobsChanged;
        _schedulerService.CurrentTriggersChanged -= OnCurrentTriggersChanged;
        _schedulerService.HistoryTriggersChanged -= OnHistoryTriggersChanged;

        // настройки сервиса
        _serviceSettingsService.UseArtNetSyncChanged -= OnUseArtNetSyncChanged;
        _serviceSettingsService.UseArtNetBroadcastChanged -= OnUseArtNetBroadcastChanged;
        _serviceSettingsService.ArtNetIpAddressChanged -= OnArtNetIpChanged;
        _serviceSettingsService.AvailableIpChanged -= OnAvailableIpChanged;
        _serviceSettingsService.TimeoutChanged -= OnTimeoutChanged;
        _serviceSettingsService.PartSizeChanged -= OnPartSizeChanged;

        // история
        _historyService.HistoryMessageReceived -= OnHistoryMessageChanged;
        _historyService.HistoryLastMessageReceived -= OnHistoryLastMessageReceived;

        // сервисный режим
        _serviceModeService.ServiceDataReceived -= OnServiceDataReceived;

        await _historyService.Stop();
        await _stateService.Stop();
        await _actionService.Stop();
        await _projectEntities.Stop();
        await _schedulerService.Stop();
        await _serviceSettingsService.Stop();
        await _commandProxyService.Stop();
        await _serviceModeService.Stop();
    }

    /// <summary>
    /// Each handler below re-raises one sub-service event with this object as sender, so
    /// subscribers only ever see ControlXService as the source.
    /// </summary>
    private void OnHistoryMessageChanged(object? sender, List<HistoryMessageDto> e)
    {
        HistoryMessagesChanged?.Invoke(this, e);
    }

    private void OnHistoryLastMessageReceived(object? sender, HistoryMessageDto e)
    {
        HistoryLastMessageReceived?.Invoke(this, e);
    }

    private void OnServiceNameChanged(object? sender, string e)
    {
        ServiceNameChanged?.Invoke(this, e);
    }

    private void OnVersionChanged(object? sender, string e)
    {
        VersionChanged?.Invoke(this, e);
    }

    private void OnStateHealthChanged(object? sender, StateHealthEventArgs e)
    {
        StateHealthChanged?.Invoke(this, e);
    }

    private void OnMultiplayerStateChanged(object? sender, DmxPlayerState e)
    {
        MultiplayerStateChanged?.Invoke(this, e);
    }

    private void OnSchedulerStateChanged(object? sender, bool e)
    {
        SchedulerStateChanged?.Invoke(this, e);
    }

    private void OnBusyStateChanged(object? sender, bool e)
    {
        BusyStateChanged?.Invoke(this, e);
    }

    private void OnLicenseInfoChanged(object? sender, LicenseInfoDto licenseInfo)
    {
        LicenseInfoChanged?.Invoke(this, licenseInfo);
    }

    private void OnHardwareInfoChanged(object? sender, HardwareInfoDto hardwareInfo)
    {
        HardwareInfoChanged?.Invoke(this, hardwareInfo);
    }

    private void OnRasterChanged(object? sender, CollectionChangedEventArgs<RasterDto> e)
    {
        RastersChanged?.Invoke(this, e);
    }

    private void OnUniversesChanged(object? sender, CollectionChangedEventArgs<UniverseDto> e)
    {
        UniversesChanged?.Invoke(this, e);
    }

    private void OnDevicesChanged(object? sender, CollectionChangedEventArgs<DeviceDto> e)
    {
        DevicesChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Unlike the other forwarders, this one passes on the original sender, the project-entities
    /// sub-service, instead of this object.
    /// </summary>
    private void OnUniverseDataReceived(object? sender, UniverseDataEventArgs e)
    {
        UniversesDataReceived?.Invoke(sender, e);
    }

    private void OnProjectChanged(object? sender, ProjectDto? e)
    {
        ProjectsChanged?.Invoke(this, e);
    }

    private void OnGroupsChanged(object? sender, CollectionChangedEventArgs<DmxGroupDto> e)
    {
        GroupsV2Changed?.Invoke(this, e);
    }

    private void OnActionsChanged(object? sender, CollectionChangedEventArgs<DmxPlayerTaskDto> e)
    {
        ActionsChanged?.Invoke(this, e);
    }

    private void OnJobsChanged(object? sender, CollectionChangedEventArgs<JobDto> e)
    {
        JobsChanged?.Invoke(this, e);
    }

    private void OnCurrentTriggersChanged(object? sender, List<TimeTriggerDto> e)
    {
        CurrentTriggersChanged?.Invoke(this, e);
    }

    private void OnHistoryTriggersChanged(object? sender, List<TimeTriggerDto> e)
    {
        HistoryTriggersChanged?.Invoke(this, e);
    }

    private void OnAvailableIpChanged(object? sender, List<LanInfoDto> e)
    {
        AvailableIpChanged?.Invoke(this, e);
    }

    private void OnArtNetIpChanged(object? sender, string e)
    {
        ArtNetIpAddressChanged?.Invoke(this, e);
    }

    private void OnUseArtNetBroadcastChanged(object? sender, bool e)
    {
        UseArtNetBroadcastChanged?.Invoke(this, e);
    }

    private void OnUseArtNetSyncChanged(object? sender, bool e)
    {
        UseArtNetSyncChanged?.Invoke(this, e);
    }

    private void OnPartSizeChanged(object? sender, int? e)
    {
        PartSizeChanged?.Invoke(this, e);
    }

    private void OnTimeoutChanged(object? sender, int? e)
    {
        TimeoutChanged?.Invoke(this, e);
    }

    private void OnServiceDataReceived(object? sender, byte[] data)
    {
        ServiceDataReceived?.Invoke(this, data);
    }

    /// <summary>
    /// Returns true only if the RPC request is accepted and the uploader reports success. A GUID
    /// names this upload and is used both as the RPC payload and as the last segment of the file
    /// and stage topics, such as "talneto/cx/hall/v1/state/upload/&lt;guid&gt;".
    /// </summary>
    private async Task<bool> Upload(string filename, string operation, CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Upload project [{name}]", filename);

        string topic = string.Format(UploadOnTopic, "talneto/cx", _serviceId);
        string uniqueTopic = Guid.NewGuid().ToString();

        // ожидание ответа RPC
        MqttRpcClientOptions options = new MqttRpcClientOptionsBuilder()
            .WithTopicGenerationStrategy(new MqttRpcClientTopicGenerationWithParametersStrategy(topic))
            .Build();

        using IMqttRpcClient mqttRpcClient = new MqttClientFactory().CreateMqttRpcClient(_mqttClient, options);

        try
        {
            // Sends the "uploadrequest" method with the GUID as payload at QoS ExactlyOnce and
            // waits Timeout seconds (2 if unset). A timeout becomes false below, but any other
            // exception propagates to the caller.
            byte[]? response = await mqttRpcClient.ExecuteAsync(TimeSpan.FromSeconds(_serviceSettingsService.Timeout ?? 2), "uploadrequest", uniqueTopic, MqttQualityOfServiceLevel.ExactlyOnce);
            if (response == null)
            {
                return false;
            }

            // Encoding.Default is UTF-8 on .NET Core; a reply that deserializes to null or carries
            // Result false refuses the upload.
            RequestOperationResult? result = JsonSerializer.Deserialize<RequestOperationResult>(Encoding.Default.GetString(response), _ropJso);
            if (result == null || !result.Result)
            {
                return false;
            }
        }
        catch (MqttCommunicationTimedOutException)
        {
            return false;
        }

        // загрузка файла
        string uploadTopic = topic + "/" + uniqueTopic;
        // With service "hall" this is "talneto/cx/hall/v1/state/upload/<guid>/stage", where the
        // controller reports the processing stages of this upload.
        string uploadStageTopic = string.Format(UploadFileOperationStage, "talneto/cx", _serviceId, uniqueTopic);

        // The uploader takes the per-message timeout and part size from the settings sub-service,
        // falling back to 2 seconds and UploadPartSize.
        _mqttFileUploader = new MqttFileUploaderBuilder(_mqttClient)
            .WithTimeout(TimeSpan.FromSeconds(_serviceSettingsService.Timeout ?? 2))
            .WithRootTopic(uploadTopic)
            .WithPartSize(_serviceSettingsService.PartSize ?? UploadPartSize)
            .Build();

        // Declared before Subscribe so that the handler can capture it; the handler reads it only
        // when a message arrives, by which time it holds the real id.
        uint operationSubscribeId = 0;
        // The stage subscription is made before the upload starts so that stages sent during the
        // upload are not missed; empty payloads and those that deserialize to null are skipped.
        uint id = await _messageDispatcher.Subscribe(uploadStageTopic, async (args, id) =>
        {
            string payload = args.ConvertPayloadToString();
            if (string.IsNullOrEmpty(payload))
            {
                return;
            }

            FileOperationData? data = JsonSerializer.Deserialize<FileOperationData>(payload, _jsonSerializerOptions);
            if (data == null)
            {
                return;
            }

            FileOperationDataReceived?.Invoke(this, data);
            // A finish stage ends the stage subscription; this is the only place it is removed
            // after a successful upload.
            if (data.IsFinish)
            {
                await _messageDispatcher.Unsubscribe(operationSubscribeId);
            }
        });
        operationSubscribeId = id;

        // Set to null first because the lambda refers to itself to unsubscribe; it detaches both
        // handlers and drops the uploader.
        EventHandler? uploadCompleted = null;
        uploadCompleted = (sender, args) =>
        {
            _mqttFileUploader!.UploadFileProgress -= OnUploadProgress;
            _mqttFileUploader.UploadFileCompleted -= uploadCompleted;
            _mqttFileUploader = null;
        };

        // The progress handler is attached before UploadFile runs so that part 1 is seen and
        // UploadStarted fires.
        _mqttFileUploader.UploadFileProgress += OnUploadProgress;
        _mqttFileUploader.UploadFileCompleted += uploadCompleted;

        // The operation string ("create", "update" or "restore") travels with the file. The public
        // wrappers discard this result. An upload that fails, throws or is cancelled gets no
        // finish stage, so its stage subscription and handlers are removed here.
        bool uploaded = false;
        try
        {
            // If UploadFile throws, uploaded stays false, the finally block cleans up and the
            // exception still reaches the caller.
            return uploaded = await _mqttFileUploader.UploadFile(filename, operation, cancellationToken);
        }
        finally
        {
            if (!uploaded)
            {
                uploadCompleted(this, EventArgs.Empty);
                await _messageDispatcher.Unsubscribe(operationSubscribeId);
            }
        }
    }

    /// <summary>
    /// The three public upload methods differ only in the operation string, and all three return
    /// without reporting whether the upload succeeded.
    /// </summary>
    public async Task ImportNewProject(string filename, CancellationToken cancellationToken = default)
    {
        await Upload(filename, CreateNew, cancellationToken);
    }

    public async Task UpdateProject(string filename, CancellationToken cancellationToken = default)
    {
        await Upload(filename, UpdateExist, cancellationToken);
    }

    public async Task RestoreProject(string filename, CancellationToken cancellationToken = default)
    {
        await Upload(filename, RestoreControlX, cancellationToken);
    }

    /// <summary>
    /// Translates the uploader's part counter into start, progress and completion events. With
    /// TotalPart 3, part 1 raises UploadStarted then UploadProgress, part 2 only UploadProgress,
    /// and part 3 UploadProgress then UploadCompleted; with TotalPart 1 all three fire in the one
    /// call.
    /// </summary>
    private void OnUploadProgress(object? sender, MqttUploadFileProgressEventArgs e)
    {
        if (e.CurrentPart == 1)
        {
            UploadStarted?.Invoke(this, EventArgs.Empty);
        }
        UploadProgress?.Invoke(this, new UploadProgressArgs
        {
            CurrentPart = e.CurrentPart,
            TotalParts = e.TotalPart
        });

        if (e.CurrentPart == e.TotalPart)
        {
            UploadCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Goes through the timeout path, so a manual cancel also stops listening and raises
    /// DownloadCancelled with the timeout message; it does nothing if no download is in progress.
    /// </summary>
    public void CancelDownload()
    {
        OnDownloadTimeout(null);
    }

    /// <summary>
    /// Returns false without doing anything if a download is already in progress, and false after
    /// cleaning up if setup fails; true only means the request was sent, not that the archive
    /// arrived.
    /// </summary>
    public async Task<bool> StartDownload(string path)
    {
        if (_mqttFileDownloader != null)
        {
            return false;
        }

        try
        {
            // The target folder is created if missing; CreateDirectory also creates any missing
            // parent folders.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // With service "hall" this is "talneto/cx/hall/v1/state/on", where the download
            // request is published.
            string topic = string.Format(DownloadOnTopic, "talneto/cx", _serviceId);
            // With service "hall" this is "talneto/cx/hall/v1/state/download/<guid>". The
            // controller is told this topic and sends the archive under it.
            string uniqueTopic = $"{"talneto/cx"}/{_serviceId}/v1/state/download/{Guid.NewGuid()}";

            _mqttFileDownloader = new MqttFileDownloaderBuilder(_mqttClient)
            .WithRootTopic(uniqueTopic)
            .WithFolder(path)
            .WithTimeout(TimeSpan.FromSeconds(_serviceSettingsService.Timeout ?? 2))
            .Build();

            // Handlers are attached before listening so that the downloader's first events are not
            // lost.
            SubscribeDownload();

            // Listening starts before the request is published, so the downloader is already
            // subscribed when the controller begins sending under the unique topic.
            await _mqttFileDownloader.Listen();

            // The payload is the unique topic itself, published at QoS AtMostOnce and not
            // retained.
            await _messageDispatcher.PublishStringAsync(topic, uniqueTopic, MqttQualityOfServiceLevel.AtMostOnce, false);

            _downloadTimer ??= new Timer(OnDownloadTimeout);

            // One-shot timer: due in 50,000 ms with period -1, so OnDownloadTimeout runs once
            // unless a download start disarms it first.
            _downloadTimer.Change(DownloadTimeout, -1);
            return true;
        }
        catch (Exception e)
        {
            // Any failure in directory creation, listening or publishing is logged and reported as
            // false, and the downloader is let go so that a later download can start.
            _logger.LogError(e, "ControlXService.ProjectDownload");
            _mqttFileDownloader?.StopListen();
            UnsubscribeDownload();
            _mqttFileDownloader = null;
        }

        return false;
    }

    /// <summary>
    /// Also the System.Threading.Timer callback, so when the timer fires it runs on a thread-pool
    /// thread and DownloadCancelled is raised there. The null check makes it do nothing once the
    /// download has completed, been cancelled or already timed out.
    /// </summary>
    private void OnDownloadTimeout(object? state)
    {
        if (_mqttFileDownloader != null)
        {
            _mqttFileDownloader.StopListen();
            UnsubscribeDownload();
            _mqttFileDownloader = null;
            // Disarms the timer with -1 so that a cancel through CancelDownload does not lead to a
            // second run later.
            _downloadTimer?.Change(-1, -1);
            DownloadCancelled?.Invoke(this, "ControlXService: Timeout on request download.");
        }
    }

    /// <summary>
    /// Both helpers do nothing while no downloader exists, so they must be called before the field
    /// is set to null.
    /// </summary>
    private void SubscribeDownload()
    {
        if (_mqttFileDownloader != null)
        {
            _mqttFileDownloader.DownloadStarted += OnDownloadStarted;
            _mqttFileDownloader.DownloadCancelled += OnDownloadCancelled;
            _mqttFileDownloader.DownloadProgress += OnDownloadProgress;
            _mqttFileDownloader.DownloadCompleted += OnDownloadCompleted;
        }
    }

    private void UnsubscribeDownload()
    {
        if (_mqttFileDownloader != null)
        {
            _mqttFileDownloader.DownloadStarted -= OnDownloadStarted;
            _mqttFileDownloader.DownloadCancelled -= OnDownloadCancelled;
            _mqttFileDownloader.DownloadProgress -= OnDownloadProgress;
            _mqttFileDownloader.DownloadCompleted -= OnDownloadCompleted;
        }
    }

    /// <summary>
    /// The timer is disarmed before the event is raised, and the downloader is released afterwards
    /// so that StartDownload accepts a new download.
    /// </summary>
    private void OnDownloadCompleted(object? sender, MqttDownloadCompletedArgs e)
    {
        _downloadTimer?.Change(-1, -1);
        DownloadCompleted?.Invoke(this, EventArgs.Empty);
        UnsubscribeDownload();
        _mqttFileDownloader = null;
    }

    /// <summary>
    /// Reuses the upload argument type, copying TotalPart into TotalParts.
    /// </summary>
    private void OnDownloadProgress(object? sender, MqttUploadFileProgressEventArgs e)
    {
        DownloadProgress?.Invoke(this, new UploadProgressArgs { CurrentPart = e.CurrentPart, TotalParts = e.TotalPart });
    }

    /// <summary>
    /// Raised by the downloader itself; its message is passed on unchanged after the downloader is
    /// released.
    /// </summary>
    private void OnDownloadCancelled(object? sender, string e)
    {
        UnsubscribeDownload();
        _mqttFileDownloader = null;
        DownloadCancelled?.Invoke(this, e);
    }

    /// <summary>
    /// Disarming the timer here means DownloadTimeout limits only the wait for the transfer to
    /// begin, not its total length.
    /// </summary>
    private void OnDownloadStarted(object? sender, MqttDownloadStartedArgs e)
    {
        _downloadTimer?.Change(-1, -1);
        DownloadStarted?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// From here on, each public method only awaits the matching sub-service call; any result or
    /// exception comes from that sub-service.
    /// </summary>
    public async Task Update(DmxPlayerTaskDto task)
    {
        await _actionService.Update(task);
    }

    public async Task RemoveGroup(int id)
    {
        await _actionService.RemoveGroup(id);
    }

    public async Task CreateNewGroup()
    {
        await _actionService.CreateNewGroup();
    }

    public async Task UpdateGroupLevel(int id, int level)
    {
        await _actionService.UpdateGroupLevel(id, level);
    }

    public async Task SetAllGroupLevel(int level)
    {
        await _actionService.SetAllGroupLevel(level);
    }

    public async Task RenameGroup(int id, string name)
    {
        await _actionService.RenameGroup(id, name);
    }

    /// <summary>
    /// Passes on to the action sub-service's MoveTo with the arguments in the same order.
    /// </summary>
    public async Task ScenarioMoveTo(int fromId, int order, int toId)
    {
        await _actionService.MoveTo(fromId, order, toId);
    }

    public async Task ReorderAction(int groupId, int order, int newOrder)
    {
        await _actionService.ReorderAction(groupId, order, newOrder);
    }

    public async Task OffAllActions()
    {
        await _actionService.OffAllActions();
    }

    public async Task SetMultiplayerState(int state)
    {
        await _stateService.SetMultiplayerState(state);
    }

    public async Task SetSchedulerState(bool state)
    {
        await _stateService.SetSchedulerState(state);
    }

    public async Task SetServiceName(string serviceName)
    {
        await _stateService.SetServiceName(serviceName);
    }

    public async Task SubscribeToUniverseData(int universeId)
    {
        await _projectEntities.SubscribeToUniverseData(universeId);
    }

    public async Task UnsubscribeFromUniverseData(int universeId)
    {
        await _projectEntities.UnsubscribeFromUniverseData(universeId);
    }

    public async Task SetCoordinates(string coords)
    {
        await _projectEntities.SetCoordinates(coords);
    }

    public async Task SetDescription(string description)
    {
        await _projectEntities.SetDescription(description);
    }

    public async Task Update(DeviceDto deviceDto)
    {
        await _projectEntities.Update(deviceDto);
    }

    public async Task DeleteDevice(int id)
    {
        await _projectEntities.DeleteDevice(id);
    }

    public async Task Add(DeviceDto dto)
    {
        await _projectEntities.Add(dto);
    }

    public async Task AddOrUpdateJob(JobDto jobDto)
    {
        await _schedulerService.AddOrUpdateJob(jobDto);
    }

    public async Task RemoveJob(JobDto jobDto)
    {
        await _schedulerService.RemoveJob(jobDto);
    }

    public async Task RemoveJobs(IEnumerable<int> ids)
    {
        await _schedulerService.RemoveJobs(ids);
    }

    public async Task SetJobOrder(int id, int newOrder)
    {
        await _schedulerService.SetJobOrder(id, newOrder);
    }

    public async Task TestActions(List<JobActionDto> actions)
    {
        await _commandProxyService.TestActions(actions);
    }

    public async Task SetArtNetSync(bool sync)
    {
        await _serviceSettingsService.SetArtNetSync(sync);
    }

    public async Task SetArtNetBroadcast(bool broadcast)
    {
        await _serviceSettingsService.SetArtNetBroadcast(broadcast);
    }

    public async Task SetIpAddress(string ip)
    {
        await _serviceSettingsService.SetIpAddress(ip);
    }

    public async Task SetPartSize(int partsize)
    {
        await _serviceSettingsService.SetPartSize(partsize);
    }

    public async Task SetTimeout(int timeout)
    {
        await _serviceSettingsService.SetTimeout(timeout);
    }

    /// <summary>
    /// Returns the RPC response reason together with the addresses, exactly as the settings
    /// sub-service produces them.
    /// </summary>
    public async Task<(MqttRpcResponseReason, IEnumerable<LanInfoDto>)> GetAvailableIps(CancellationToken cts = default)
    {
        return await _serviceSettingsService.GetAvailableIps(cts);
    }

    /// <summary>
    /// The universe list and the raw data bytes go unchanged to the service-mode sub-service.
    /// </summary>
    public async Task SetServiceModeData(List<ushort> universes, byte[] data)
    {
        await _serviceModeService.SetServiceModeData(universes, data);
    }
}
