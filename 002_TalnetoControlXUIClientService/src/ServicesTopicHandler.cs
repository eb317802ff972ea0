/*
 * Tracks which services are present on the broker by subscribing to six wildcard state topics
 * under a shared prefix: health, version, servicename, projectname, dmx and scheduler. Every
 * message is keyed by the topic level that the wildcard matched, and a dictionary holds one
 * descriptor per key. Whichever topic first mentions a key creates its descriptor, and later
 * messages update fields on it. Health messages carry a timestamp, and an empty health payload
 * removes the service. Each change raises ServicesChanged with its reason; heartbeats for known
 * services also raise HealthTimeChanged.
 */
using System.Globalization;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.UIClient.Service.Common;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using MQTTnet;

namespace Talneto.ControlX.UIClient.Service;

/// <summary>
///     Handle heartbeat messages of the `talneto/cx` MQTt topic.
/// </summary>
public class ServicesTopicHandler
{
    /// <summary>
    /// Id of the health subscription. StopHandle treats 0 as nothing subscribed and uses this id as
    /// the marker for all six.
    /// </summary>
    private uint _topicIdentifier;
    private uint _versionTopicId;
    private uint _serviceNameId;
    private uint _projectNameId;
    private uint _dmxStateId;
    private uint _schedulerStateId;
    private readonly MqttMessageDispatcher _messageDispatcher;
    /// <summary>
    /// The + wildcard matches exactly one topic level: the service key that FindDescriptor reads
    /// back.
    /// </summary>
    private const string MQTT_SERVICES_TOPIC_PATTERN = "{0}/+/v1/state/health";
    private string _serviceTopic = string.Empty;
    private string _versionTopic = string.Empty;
    private string _serviceNameTopic = string.Empty;
    private string _projectNameTopic = string.Empty;
    private string _dmxStateTopic = string.Empty;
    private string _schedulerStateTopic = string.Empty;
    /// <summary>
    /// Keyed by the wildcard-matched topic level, not by the servicename payload. AvailableServices
    /// copies these values into a new list on every read.
    /// </summary>
    private Dictionary<string, ControlXServiceDescriptor> _serviceDescriptors = new();
    private const string VERSION_CONTROLX_TOPIC_PATTERN = "{0}/+/v1/state/version";
    private const string SERVICE_NAME_TOPIC_PATTERN = "{0}/+/v1/state/servicename";
    private const string PROJECT_NAME_TOPIC_PATTERN = "{0}/+/v1/state/projectname";
    private const string DMX_STATE_TOPIC_PATTERN = "{0}/+/v1/state/dmx";
    private const string SCHEDULER_STATE_TOPIC_PATTERN = "{0}/+/v1/state/scheduler";

    /// <summary>
    ///     List of available ControlX services.
    /// </summary>
    public IReadOnlyList<ControlXServiceDescriptor> AvailableServices =>
        _serviceDescriptors.Values.ToList().AsReadOnly();

    /// <summary>
    ///     Signals changes of the <see cref="AvailableServices" />.
    /// </summary>
    public event EventHandler<CollectionChangedEventArgs<ControlXServiceDescriptor>>? ServicesChanged;

    /// <summary>
    /// Raised only for health messages about an already known service, before the matching
    /// ServicesChanged.
    /// </summary>
    public event EventHandler<ControlXServiceDescriptor>? HealthTimeChanged;

    public ServicesTopicHandler(MqttMessageDispatcher messageDispatcher)
    {
        _messageDispatcher = messageDispatcher ?? throw new ArgumentNullException(nameof(messageDispatcher));
        // The topic strings are built once here from the shared prefix constant.
        _serviceTopic = string.Format(MQTT_SERVICES_TOPIC_PATTERN, Constants.CONST_MQTT_PREFIX);
        _versionTopic = string.Format(VERSION_CONTROLX_TOPIC_PATTERN, Constants.CONST_MQTT_PREFIX);
        _projectNameTopic = string.Format(PROJECT_NAME_TOPIC_PATTERN, Constants.CONST_MQTT_PREFIX);
        _serviceNameTopic = string.Format(SERVICE_NAME_TOPIC_PATTERN, Constants.CONST_MQTT_PREFIX);
        _dmxStateTopic = string.Format(DMX_STATE_TOPIC_PATTERN, Constants.CONST_MQTT_PREFIX);
        _schedulerStateTopic = string.Format(SCHEDULER_STATE_TOPIC_PATTERN, Constants.CONST_MQTT_PREFIX);
    }

    /// <summary>
    ///     Subscribe on heartbeat messages of the `talneto/cx/[service name]/v1/state/health` MQTT topic.
    /// </summary>
    /// <returns>The task representing the asynchronous operation.</returns>
    public async Task StartHandle()
    {
        // Stopping first makes a repeated StartHandle replace the subscriptions instead of adding
        // a second set.
        await StopHandle();
        // Each pattern gets its own callback, and the returned ids are kept for StopHandle.
        _topicIdentifier = await _messageDispatcher.Subscribe(_serviceTopic, ReceiveServicesHandler);
        _versionTopicId = await _messageDispatcher.Subscribe(_versionTopic, ReceiveVersion);
        _serviceNameId = await _messageDispatcher.Subscribe(_serviceNameTopic, ReceiveServiceName);
        _projectNameId = await _messageDispatcher.Subscribe(_projectNameTopic, ReceiveProjectName);
        _dmxStateId = await _messageDispatcher.Subscribe(_dmxStateTopic, ReceiveDmxState);
        _schedulerStateId = await _messageDispatcher.Subscribe(_schedulerStateTopic, ReceiveSchedulerState);
    }

    /// <summary>
    ///     Unsubscribe MQTT topic subscription.
    /// </summary>
    /// <returns>The task representing the asynchronous operation.</returns>
    public async Task StopHandle()
    {
        // Only the health id is checked, on the assumption that the other five were set by the
        // same StartHandle.
        if (_topicIdentifier != 0)
        {
            await _messageDispatcher.Unsubscribe(_topicIdentifier);
            await _messageDispatcher.Unsubscribe(_versionTopicId);
            await _messageDispatcher.Unsubscribe(_serviceNameId);
            await _messageDispatcher.Unsubscribe(_projectNameId);
            await _messageDispatcher.Unsubscribe(_dmxStateId);
            await _messageDispatcher.Unsubscribe(_schedulerStateId);
            _topicIdentifier = 0;
            // Known services are forgotten without raising ServicesChanged, so listeners are not
            // told about these removals.
            _serviceDescriptors.Clear();
        }
    }

    private bool FindDescriptor(string topic, out string serviceName,
        out ControlXServiceDescriptor? descriptor)
    {
        // The key is the fourth level from the end, so a prefix containing slashes does not shift
        // it. Example: "p/q/lamp/v1/state/dmx" splits into six parts, and [^4] is "lamp".
        var splitted = topic.Split("/");
        serviceName = splitted[^4];
        // serviceName is set even when no descriptor exists yet, so callers can use it to add one.
        return _serviceDescriptors.TryGetValue(serviceName, out descriptor);
    }

    private void ReceiveParameterCore(MqttApplicationMessage args,
        Action<ControlXServiceDescriptor, string> update, Func<string, string, string, ControlXServiceDescriptor> create)
    {
        // Shared by the five non-health topics: update sets one field on a known service, and
        // create builds a descriptor for the first message about a key.
        var payloadString = args.ConvertPayloadToString();
        var topic = args.Topic;
        var reason = CollectionChangedReason.None;
        if (FindDescriptor(topic, out var serviceName, out var descriptor))
        {
            reason = CollectionChangedReason.Updated;
            update(descriptor!, payloadString!);
        }
        else
        {
            reason = CollectionChangedReason.Add;
            // A descriptor created here keeps LastTime at DateTimeOffset.MinValue until a health
            // message for the same key arrives.
            descriptor = create(topic, serviceName, payloadString!);
            _serviceDescriptors.Add(serviceName, descriptor);
        }

        if (descriptor != null)
            RaiseServicesChanged(descriptor, reason);
    }

    private Task ReceiveDmxState(MqttApplicationMessage args, uint id)
    {
        ReceiveParameterCore(args, (descriptor, payload) => descriptor.DmxState = MapDmxState(payload),
            (topic, name, payload) => new ControlXServiceDescriptor
            {
                Topic = topic,
                DmxState = MapDmxState(payload),
                Name = name,
                LastTime = DateTimeOffset.MinValue,
            });
        return Task.CompletedTask;
    }
    
    /// <summary>
    /// A payload that is not an integer, or an integer that is not a defined DmxPlayerState value,
    /// maps to Stopped.
    /// </summary>
    internal static DmxPlayerState MapDmxState(string payload)
    {
        if (int.TryParse(payload, out var state) && Enum.IsDefined(typeof(DmxPlayerState), state))
        {
            return (DmxPlayerState)state;
        }

        return DmxPlayerState.Stopped;
    }

    private Task ReceiveSchedulerState(MqttApplicationMessage args, uint id)
    {
        // Only the exact payload "1" means true. Any other text, including "true", and a null
        // payload give false.
        ReceiveParameterCore(args, (descriptor, payload) => descriptor.SchedulerState = payload?.Equals("1") ?? false,
            (topic, name, payload) => new ControlXServiceDescriptor
            {
                Topic = topic,
                SchedulerState = payload?.Equals("1") ?? false,
                Name = name,
                LastTime = DateTimeOffset.MinValue,
            });
        return Task.CompletedTask;
    }

    private Task ReceiveServiceName(MqttApplicationMessage args, uint id)
    {
        ReceiveParameterCore(args, (descriptor, payload) => descriptor.ServiceName = payload,
            (topic, name, payload) => new ControlXServiceDescriptor
            {
                Topic = topic,
                ServiceName = payload,
                Name = name,
                LastTime = DateTimeOffset.MinValue,
            });
        return Task.CompletedTask;
    }

    private Task ReceiveProjectName(MqttApplicationMessage args, uint id)
    {
        ReceiveParameterCore(args, (descriptor, payload) => descriptor.ProjectName = payload,
            (topic, name, payload) => new ControlXServiceDescriptor
            {
                Topic = topic,
                ProjectName = payload,
                Name = name,
                LastTime = DateTimeOffset.MinValue,
            });
        return Task.CompletedTask;
    }

    private Task ReceiveVersion(MqttApplicationMessage args, uint id)
    {
        ReceiveParameterCore(args, (descriptor, payload) => descriptor.VersionControlX = payload,
            (topic, name, payload) => new ControlXServiceDescriptor
            {
                Topic = topic,
                Name = name,
                LastTime = DateTimeOffset.MinValue,
                VersionControlX = payload,
            });
        return Task.CompletedTask;
    }

    private Task ReceiveServicesHandler(MqttApplicationMessage args, uint id)
    {
        // A missing payload is treated as empty.
        var payloadString = args.ConvertPayloadToString() ?? string.Empty;
        var topic = args.Topic;
        var reason = CollectionChangedReason.None;
        var exists = FindDescriptor(topic, out var serviceName, out var descriptor);
        // An empty payload for a known service is a removal. An empty payload for an unknown key
        // falls into the else branch, fails the date parse and is ignored.
        if (string.IsNullOrEmpty(payloadString) && exists)
        {
            reason = CollectionChangedReason.Removed;
            _serviceDescriptors.Remove(serviceName);
        }
        else
        {
            // Parsed with the invariant culture. A payload that is not a date is dropped without
            // any event, leaving an existing descriptor unchanged.
            if (!DateTimeOffset.TryParse(payloadString, CultureInfo.InvariantCulture, out var time))
            {
                return Task.CompletedTask;
            }

            if (exists)
            {
                reason = CollectionChangedReason.Updated;
                // The time is stored before HealthTimeChanged fires, so its handlers see the new
                // value; ServicesChanged(Updated) follows.
                descriptor!.LastTime = time;
                HealthTimeChanged?.Invoke(this, descriptor);
            }
            else
            {
                reason = CollectionChangedReason.Add;
                // A service first seen through health gets an empty version string; its other
                // fields are not set here.
                descriptor = new ControlXServiceDescriptor
                {
                    Topic = topic,
                    LastTime = time,
                    VersionControlX = string.Empty,
                    Name = serviceName,
                };
                _serviceDescriptors.Add(serviceName, descriptor);
            }
        }

        // After a removal, descriptor still holds the removed object, so it is reported as
        // OldItem.
        if (descriptor != null)
            RaiseServicesChanged(descriptor, reason);

        return Task.CompletedTask;
    }

    private void RaiseServicesChanged(ControlXServiceDescriptor serviceDescriptor, CollectionChangedReason reason)
    {
        // NewItem is set for Add and Updated, and OldItem for Removed; for None both are null.
        var args = new CollectionChangedEventArgs<ControlXServiceDescriptor>
        {
            Reason = reason,
            NewItem = reason == CollectionChangedReason.Add || reason == CollectionChangedReason.Updated
                ? serviceDescriptor
                : null,
            OldItem = reason == CollectionChangedReason.Removed ? serviceDescriptor : null,
        };
        ServicesChanged?.Invoke(this, args);
    }
}
