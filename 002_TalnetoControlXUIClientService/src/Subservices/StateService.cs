/*
 * Keeps one controller's state in step with its MQTT topics through a message dispatcher. Start
 * stores the service id, builds a topic for each state name and subscribes a handler to each one.
 * Stop releases the subscriptions by the ids that Start recorded. Each handler parses its payload,
 * stores the value and raises its event, while the set methods only publish. Start must run before
 * any setter, because every topic is built from the stored id.
 */
using System.Globalization;
using System.Text.Json;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Microsoft.Extensions.Logging;
using MQTTnet;

namespace Talneto.ControlX.UIClient.Service.Subservices;

/// <summary>
/// Mirrors the controller's state from the retained topics &lt;root&gt;/&lt;svc&gt;/v1/state/*: health
/// (DateTimeOffset "O", invariant), version, servicename (text), dmx (integer DmxPlayerState),
/// scheduler and busy ("1" = on), startat (DateTimeOffset "O"), project, license and hardware
/// (JSON). Properties change only when the controller publishes; each arriving value raises the
/// matching event, and an empty payload resets the property. The setters only publish to
/// …/dmx/set, …/scheduler/set and …/servicename/set; the controller re-publishes the read topic.
/// </summary>
public class StateService
{
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    private readonly ILogger<ControlXService> _logger;

    /// <summary>
    /// The placeholders are the root topic, the service id and the state name. For example,
    /// StateTopic("dmx") with id svc1 gives &lt;root&gt;/svc1/v1/state/dmx, and the set pattern
    /// appends /set.
    /// </summary>
    private const string STATE_TOPIC_PATTERN = "{0}/{1}/v1/state/{2}";
    private const string STATE_SET_TOPIC_PATTERN = "{0}/{1}/v1/state/{2}/set";

    private string _serviceId = string.Empty;
    /// <summary>
    /// Stop unsubscribes by these ids.
    /// </summary>
    private readonly List<uint> _topicIds = [];

    public string? ServiceName { get; private set; }
    public DmxPlayerState MultiplayerState { get; private set; }
    public bool SchedulerState { get; private set; }
    public bool BusyState { get; private set; }
    public string? VersionControlX { get; private set; }
    public LicenseInfoDto? LicenseInfo { get; private set; }
    public HardwareInfoDto? HardwareInfo { get; private set; }
    public DateTimeOffset? StartAt { get; private set; }
    public ProjectDto? CurrentProject { get; private set; }

    public event EventHandler<ProjectDto?>? ProjectsChanged;
    public event EventHandler<DmxPlayerState>? MultiplayerStateChanged;
    public event EventHandler<bool>? SchedulerStateChanged;
    public event EventHandler<bool>? BusyStateChanged;
    public event EventHandler<StateHealthEventArgs>? StateHealthChanged;
    public event EventHandler<string>? VersionChanged;
    public event EventHandler<LicenseInfoDto>? LicenseInfoChanged;
    public event EventHandler<HardwareInfoDto>? HardwareInfoChanged;
    public event EventHandler<string>? ServiceNameChanged;

    /// <summary>
    /// Nothing is subscribed until Start is called.
    /// </summary>
    public StateService(MqttMessageDispatcher messageDispatcher, JsonSerializerOptions jsonSerializerOptions, ILogger<ControlXService> logger)
    {
        _messageDispatcher = messageDispatcher;
        _jsonSerializerOptions = jsonSerializerOptions;
        _logger = logger;
    }

    public async Task Start(string serviceId)
    {
        // Stored first, because every StateTopic call below and every later setter builds its
        // topic from this id.
        _serviceId = serviceId;

        // Subscriptions run one after another, and each id is recorded as soon as its Subscribe
        // returns. If a later Subscribe throws, Stop can still release the ones already made.
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("health"), HealthHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("version"), VersionHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("servicename"), ServiceNameHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("dmx"), DmxHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("scheduler"), SchedulerHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("busy"), BusyHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("startat"), StartAtHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("project"), ProjectHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("license"), LicenseHandler));
        _topicIds.Add(await _messageDispatcher.Subscribe(StateTopic("hardware"), HardwareHandler));
    }

    public async Task Stop()
    {
        foreach (uint topicId in _topicIds)
        {
            await _messageDispatcher.Unsubscribe(topicId);
        }
        // Cleared so that the next Stop only sees ids from the next Start.
        _topicIds.Clear();
    }

    /// <summary>
    /// Sends the state as integer text, e.g. 1 for Playing.
    /// </summary>
    public async Task SetMultiplayerState(int state)
    {
        await _messageDispatcher.PublishStringAsync(StateSetTopic("dmx"), state.ToString(CultureInfo.InvariantCulture));
    }

    public async Task SetSchedulerState(bool state)
    {
        // Sends 1 or 0, the same text that SchedulerHandler reads back.
        await _messageDispatcher.PublishStringAsync(StateSetTopic("scheduler"), state ? "1" : "0");
    }

    public async Task SetServiceName(string serviceName)
    {
        // The text is sent as given; the local ServiceName stays as it is until the read topic
        // echoes the new name.
        await _messageDispatcher.PublishStringAsync(StateSetTopic("servicename"), serviceName);
    }

    private string StateTopic(string name) => string.Format(STATE_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId, name);

    private string StateSetTopic(string name) => string.Format(STATE_SET_TOPIC_PATTERN, Constants.MqttRootTopic, _serviceId, name);

    /// <summary>
    /// Health is not stored in any property. Each valid time only raises StateHealthChanged.
    /// </summary>
    private Task HealthHandler(MqttApplicationMessage args, uint id)
    {
        // A payload that is not a time is ignored.
        if (DateTimeOffset.TryParse(args.ConvertPayloadToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
        {
            StateHealthChanged?.Invoke(this, new StateHealthEventArgs { LastTime = time });
        }
        return Task.CompletedTask;
    }

    private Task VersionHandler(MqttApplicationMessage args, uint id)
    {
        // The value is stored even when the payload reads as null; in that case VersionChanged is
        // not raised and readers see null.
        VersionControlX = args.ConvertPayloadToString();
        if (VersionControlX != null)
        {
            VersionChanged?.Invoke(this, VersionControlX);
        }
        return Task.CompletedTask;
    }

    private Task ServiceNameHandler(MqttApplicationMessage args, uint id)
    {
        // As with the version, a null payload clears ServiceName without raising
        // ServiceNameChanged.
        ServiceName = args.ConvertPayloadToString();
        if (ServiceName != null)
        {
            ServiceNameChanged?.Invoke(this, ServiceName);
        }
        return Task.CompletedTask;
    }

    private Task DmxHandler(MqttApplicationMessage args, uint id)
    {
        // The same mapping as the services list: anything but a defined integer is Stopped.
        MultiplayerState = ServicesTopicHandler.MapDmxState(args.ConvertPayloadToString()!);
        MultiplayerStateChanged?.Invoke(this, MultiplayerState);
        return Task.CompletedTask;
    }

    private Task SchedulerHandler(MqttApplicationMessage args, uint id)
    {
        // Only the exact text 1 means on, so 0, true, an empty payload or null all read as false.
        // The event fires for every message.
        SchedulerState = args.ConvertPayloadToString() == "1";
        SchedulerStateChanged?.Invoke(this, SchedulerState);
        return Task.CompletedTask;
    }

    private Task BusyHandler(MqttApplicationMessage args, uint id)
    {
        BusyState = args.ConvertPayloadToString() == "1";
        BusyStateChanged?.Invoke(this, BusyState);
        return Task.CompletedTask;
    }

    private Task StartAtHandler(MqttApplicationMessage args, uint id)
    {
        // StartAt has no event, so readers must poll the property. An empty or unparsable payload
        // sets it to null.
        StartAt = DateTimeOffset.TryParse(args.ConvertPayloadToString(), CultureInfo.InvariantCulture, DateTimeStyles.None, out var startAt)
            ? startAt
            : null;
        return Task.CompletedTask;
    }

    private Task ProjectHandler(MqttApplicationMessage args, uint id)
    {
        // Unlike license and hardware, a null project (an empty payload or JSON null) is stored
        // and still raised through ProjectsChanged, so listeners must handle null.
        if (TryReadJson(args, nameof(ProjectHandler), out ProjectDto? project))
        {
            CurrentProject = project;
            ProjectsChanged?.Invoke(this, CurrentProject);
        }
        return Task.CompletedTask;
    }

    private Task LicenseHandler(MqttApplicationMessage args, uint id)
    {
        if (TryReadJson(args, nameof(LicenseHandler), out LicenseInfoDto? licenseInfo))
        {
            LicenseInfo = licenseInfo;
            // A null result clears LicenseInfo without raising LicenseInfoChanged, so listeners of
            // that event get only non-null values.
            if (LicenseInfo != null)
            {
                LicenseInfoChanged?.Invoke(this, LicenseInfo);
            }
        }
        return Task.CompletedTask;
    }

    private Task HardwareHandler(MqttApplicationMessage args, uint id)
    {
        // The same rule as LicenseHandler applies: a null result clears HardwareInfo without
        // raising its event.
        if (TryReadJson(args, nameof(HardwareHandler), out HardwareInfoDto? hardwareInfo))
        {
            HardwareInfo = hardwareInfo;
            if (HardwareInfo != null)
            {
                HardwareInfoChanged?.Invoke(this, HardwareInfo);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// An empty payload reads as null; malformed JSON is logged and gives false, leaving the
    /// property as it was.
    /// </summary>
    private bool TryReadJson<T>(MqttApplicationMessage args, string handlerName, out T? value) where T : class
    {
        value = null;
        string? json = args.ConvertPayloadToString();
        if (string.IsNullOrEmpty(json))
        {
            // Returning true lets each handler treat an empty retained payload as a reset rather
            // than an error.
            return true;
        }

        try
        {
            // A JSON null also returns true with a null value. Bad syntax or a type mismatch
            // throws and is caught below.
            value = JsonSerializer.Deserialize<T>(json, _jsonSerializerOptions);
            return true;
        }
        catch (Exception ex)
        {
            // The message names the handler, for example "StateService.LicenseHandler". The false
            // return makes the caller skip both the store and the event.
            _logger.LogError(ex, $"{nameof(StateService)}.{handlerName}");
            return false;
        }
    }
}
