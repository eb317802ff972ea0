/*
 * Keeps a client-side copy of a remote service's settings in step over MQTT. Start builds each
 * topic from the fixed prefix "talneto/cx" and the service id, then subscribes one handler per
 * state topic. Each handler parses its payload, stores the value in the matching property and
 * raises that property's event. The Set methods and UpdateSettings only publish to the paired
 * "/set" or "/on" topics, so local state changes only when a message comes in on a subscribed
 * topic. Start must run first: until then every topic field is an empty string, and Stop relies on
 * the subscription ids that Start stores.
 */
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data;
using Talneto.ControlX.Data.ServiceDto;
using Talneto.ControlX.UIClient.Service.Utils;
using Microsoft.Extensions.Logging;
using MQTTnet;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Talneto.ControlX.UIClient.Service.Subservices;
/// <summary>
/// This service is withoud any other services and are crusial for the communication between the client and the service, as well as the connection with MQTT.
/// </summary>
public class ServiceSettingsService
{
    /// <summary>
    /// Raised from the handlers. ServiceSettingsChanged and AvailableIpChanged fire on every
    /// non-null deserialized payload; the other events fire only when the parsed value differs from
    /// the stored one.
    /// </summary>
    public event EventHandler<ClientConfigDto>? ServiceSettingsChanged;
    public event EventHandler<bool>? UseArtNetSyncChanged;
    public event EventHandler<bool>? UseArtNetBroadcastChanged;
    public event EventHandler<string>? ArtNetIpAddressChanged;
    public event EventHandler<List<LanInfoDto>>? AvailableIpChanged;
    public event EventHandler<int?>? PartSizeChanged;
    public event EventHandler<int?>? TimeoutChanged;

    /// <summary>
    /// Not assigned in the constructor, so it stays null until ServiceSettingsHandler receives a
    /// config that deserializes to a non-null object.
    /// </summary>
    public ClientConfigDto ServiceSettings { get; private set; }
    public bool UseArtNetSync { get; private set; }
    public bool UseArtNetBroadcast { get; private set; }
    public string ArtNetIpAddress { get; private set; } = string.Empty;
    /// <summary>
    /// Null until GetAvailableIps or AvailableIpHandler stores a list.
    /// </summary>
    public List<LanInfoDto> AvailableIp { get; private set; }
    /// <summary>
    /// These have public setters, so assigning them directly raises no event. A later message with
    /// the same value is then treated as unchanged. While the value is null, the first valid number
    /// always counts as a change.
    /// </summary>
    public int? PartSize { get; set; }
    public int? Timeout { get; set; }

    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly ILogger<ControlXService> _logger;

    /// <summary>
    /// {0} is the prefix and {1} is the service id; for service id "abc" this becomes
    /// "talneto/cx/abc/ccx/settings". The full-config pair uses "/on" for outgoing writes, while
    /// the single-value pairs use "/set".
    /// </summary>
    private const string SERVICE_SETTINGS_TOPIC_PATTERN = "{0}/{1}/ccx/settings";
    private string _serviceSettingsTopic = string.Empty;
    /// <summary>
    /// Ids returned by Subscribe and passed back to Unsubscribe in Stop; each stays 0 if Stop runs
    /// before Start.
    /// </summary>
    private uint _serviceSettingsTopicId;

    private const string SERVICE_SETTINGS_ON_TOPIC_PATTERN = "{0}/{1}/ccx/settings/on";
    private string _serviceServiceOnTopic = string.Empty;

    private const string SETTINGS_SYNC_TOPIC_PATTERN = "{0}/{1}/ccx/settings/sync";
    private string _settingsSyncTopic = string.Empty;
    private uint _settingsSyncTopicId;

    private const string SETTINGS_SYNC_ON_TOPIC_PATTERN = "{0}/{1}/ccx/settings/sync/set";
    private string _settingsSyncOnTopic = string.Empty;

    private const string SETTINGS_BROADCAST_TOPIC_PATTERN = "{0}/{1}/ccx/settings/broadcast";
    private string _settingsBroadcastTopic = string.Empty;
    private uint _settingsBroadcastTopicId;

    private const string SETTINGS_BROADCAST_ON_TOPIC_PATTERN = "{0}/{1}/ccx/settings/broadcast/set";
    private string _settingsBroadcastOnTopic = string.Empty;

    private const string SETTINGS_IP_TOPIC_PATTERN = "{0}/{1}/ccx/settings/ip";
    private string _settingsIpTopic = string.Empty;
    private uint _settingsIpTopicId;

    private const string SETTINGS_IP_ON_TOPIC_PATTERN = "{0}/{1}/ccx/settings/ip/set";
    private string _settingsIpOnTopic = string.Empty;

    private const string SETTINGS_PARTSIZE_TOPIC_PATTERN = "{0}/{1}/ccx/settings/partsize";
    private string _settingsPartSizeTopic = string.Empty;
    private uint _settingsPartSizeTopicId;

    private const string SETTINGS_PARTSIZE_ON_TOPIC_PATTERN = "{0}/{1}/ccx/settings/partsize/set";
    private string _settingsPartSizeOnTopic = string.Empty;

    private const string SETTINGS_TIMEOUT_TOPIC_PATTERN = "{0}/{1}/ccx/settings/timeout";
    private string _settingsTimeoutTopic = string.Empty;
    private uint _settingsTimeoutTopicId;

    private const string SETTINGS_TIMEOUT_ON_TOPIC_PATTERN = "{0}/{1}/ccx/settings/timeout/set";
    private string _settingsTimeoutOnTopic = string.Empty;

    private const string SETTINGS_AVAILABLE_IP_TOPIC_PATTERN = "{0}/{1}/ccx/settings/available";
    private string _settingsAvailableIpTopic = string.Empty;
    private uint _settingsAvailableIpTopicId;

    /// <summary>
    /// Used only for LanInfoDto lists; ClientConfigDto goes through the source-generated
    /// ControlXDTOSerizationContext instead.
    /// </summary>
    private JsonSerializerOptions _jsonSerializerOptions;

    public ServiceSettingsService(MqttMessageDispatcher messageDispatcher, JsonSerializerOptions jsonSerializerOptions, ILogger<ControlXService> logger)
    {
        _messageDispatcher = messageDispatcher;
        _logger = logger;
        _jsonSerializerOptions = jsonSerializerOptions;
    }

    /// <summary>
    /// Runs a request/response command through the dispatcher instead of waiting for the
    /// available-IP topic. A cancelled token is reported as Timeout with a null list, while other
    /// exceptions, such as a JSON parse failure, propagate to the caller.
    /// </summary>
    public async Task<(MqttFileExchanger.MqttRpcResponseReason Reason, IEnumerable<LanInfoDto>? AvailableIps)> GetAvailableIps(CancellationToken cts = default)
    {
        try
        {
            var command = new MqttRpcCommand("testcommand", "GetAvailableIps", "");
            var result = await _messageDispatcher.ExecuteCommand(command, cts);

            // Both an Ok reason and a non-empty body are required; otherwise the stored list and
            // its event are left untouched.
            if (result.Reason == MqttFileExchanger.MqttRpcResponseReason.Ok && !string.IsNullOrEmpty(result.Response))
            {
                var availableIp = JsonSerializer.Deserialize<List<LanInfoDto>>(result.Response, _jsonSerializerOptions);
                if(availableIp != null)
                {
                    // ToList makes a new list from the deserialized one, and that copy is what
                    // gets stored and passed to the event.
                    AvailableIp = availableIp.ToList();
                    AvailableIpChanged?.Invoke(this, AvailableIp);
                }
                
            }
            // Returns the stored list, not only this call's result: when the reason is not Ok,
            // this can be an earlier list or null.
            return (result.Reason, AvailableIp);

        }
        catch (OperationCanceledException)
        {
            return (MqttFileExchanger.MqttRpcResponseReason.Timeout, null);
        }
        
    }

    /// <summary>
    /// Serializes with the source-generated context and publishes to the "/on" topic.
    /// ServiceSettings itself changes only when the service publishes back on the settings topic.
    /// </summary>
    public async Task UpdateSettings(ClientConfigDto settingsDto)
    {
        string settingsString = JsonSerializer.Serialize(settingsDto,ControlXDTOSerizationContext.Default.ClientConfigDto);
        await _messageDispatcher.PublishStringAsync(_serviceServiceOnTopic, settingsString);
    }

    /// <summary>
    /// bool.ToString produces "True" or "False", which the handlers' bool.TryParse accepts because
    /// it ignores case.
    /// </summary>
    public async Task SetArtNetSync(bool sync)
    {
        await _messageDispatcher.PublishStringAsync(_settingsSyncOnTopic, sync.ToString());
    }

    public async Task SetArtNetBroadcast(bool broadcast)
    {
        await _messageDispatcher.PublishStringAsync(_settingsBroadcastOnTopic, broadcast.ToString());
    }

    public async Task SetIpAddress(string ip)
    {
        await _messageDispatcher.PublishStringAsync(_settingsIpOnTopic, ip);
    }

    public async Task SetPartSize(int partsize)
    {
        await _messageDispatcher.PublishStringAsync(_settingsPartSizeOnTopic, partsize.ToString());
    }

    public async Task SetTimeout(int timeout)
    {
        await _messageDispatcher.PublishStringAsync(_settingsTimeoutOnTopic, timeout.ToString());
    }


    /// <summary>
    /// All topic strings are assigned before any Subscribe call, so a handler can never see a
    /// half-built set of topics.
    /// </summary>
    public async Task Start(string serviceId)
    {
        _serviceSettingsTopic = string.Format(SERVICE_SETTINGS_TOPIC_PATTERN, "talneto/cx", serviceId);
        _serviceServiceOnTopic = string.Format(SERVICE_SETTINGS_ON_TOPIC_PATTERN, "talneto/cx", serviceId);

        _settingsSyncTopic = string.Format(SETTINGS_SYNC_TOPIC_PATTERN, "talneto/cx", serviceId);
        _settingsSyncOnTopic = string.Format(SETTINGS_SYNC_ON_TOPIC_PATTERN, "talneto/cx", serviceId);

        _settingsBroadcastTopic = string.Format(SETTINGS_BROADCAST_TOPIC_PATTERN, "talneto/cx", serviceId);
        _settingsBroadcastOnTopic = string.Format(SETTINGS_BROADCAST_ON_TOPIC_PATTERN, "talneto/cx", serviceId);

        _settingsIpTopic = string.Format(SETTINGS_IP_TOPIC_PATTERN, "talneto/cx", serviceId);
        _settingsIpOnTopic = string.Format(SETTINGS_IP_ON_TOPIC_PATTERN, "talneto/cx", serviceId);

        _settingsPartSizeTopic = string.Format(SETTINGS_PARTSIZE_TOPIC_PATTERN, "talneto/cx", serviceId);
        _settingsPartSizeOnTopic = string.Format(SETTINGS_PARTSIZE_ON_TOPIC_PATTERN, "talneto/cx", serviceId);

        _settingsTimeoutTopic = string.Format(SETTINGS_TIMEOUT_TOPIC_PATTERN, "talneto/cx", serviceId);
        _settingsTimeoutOnTopic = string.Format(SETTINGS_TIMEOUT_ON_TOPIC_PATTERN, "talneto/cx", serviceId);

        _settingsAvailableIpTopic = string.Format(SETTINGS_AVAILABLE_IP_TOPIC_PATTERN, "talneto/cx", serviceId);


        _serviceSettingsTopicId = await _messageDispatcher.Subscribe(_serviceSettingsTopic, ServiceSettingsHandler);
        _settingsSyncTopicId = await _messageDispatcher.Subscribe(_settingsSyncTopic, SyncHandler);
        _settingsBroadcastTopicId = await _messageDispatcher.Subscribe(_settingsBroadcastTopic, BroadcastHandler);
        _settingsIpTopicId = await _messageDispatcher.Subscribe(_settingsIpTopic, IpHandler);
        _settingsPartSizeTopicId = await _messageDispatcher.Subscribe(_settingsPartSizeTopic, PartSizeHandler);
        _settingsTimeoutTopicId = await _messageDispatcher.Subscribe(_settingsTimeoutTopic, TimeoutHandler);
        _settingsAvailableIpTopicId = await _messageDispatcher.Subscribe(_settingsAvailableIpTopic, AvailableIpHandler);
    }

    /// <summary>
    /// Releases all seven subscriptions, in a different order from Start; the topic strings keep
    /// their values.
    /// </summary>
    public async Task Stop()
    {
        await _messageDispatcher.Unsubscribe(_serviceSettingsTopicId);
        await _messageDispatcher.Unsubscribe(_settingsSyncTopicId);
        await _messageDispatcher.Unsubscribe(_settingsBroadcastTopicId);
        await _messageDispatcher.Unsubscribe(_settingsIpTopicId);
        await _messageDispatcher.Unsubscribe(_settingsAvailableIpTopicId);
        await _messageDispatcher.Unsubscribe(_settingsPartSizeTopicId);
        await _messageDispatcher.Unsubscribe(_settingsTimeoutTopicId);
    }

    /// <summary>
    /// Empty or non-boolean payloads are ignored. Example: with UseArtNetSync false, a payload
    /// "true" sets it and raises the event with true; a following "True" parses to the same value
    /// and raises nothing.
    /// </summary>
    private Task SyncHandler(MqttApplicationMessage args, uint id)
    {
        string settings = args.ConvertPayloadToString()!;
        if (string.IsNullOrEmpty(settings)) return Task.CompletedTask;
        if (bool.TryParse(settings, out bool sync))
        {
            if (UseArtNetSync != sync)
            {
                UseArtNetSync = sync;
                UseArtNetSyncChanged?.Invoke(this, sync);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same steps as SyncHandler, applied to UseArtNetBroadcast.
    /// </summary>
    private Task BroadcastHandler(MqttApplicationMessage args, uint id)
    {
        string settings = args.ConvertPayloadToString()!;
        if (string.IsNullOrEmpty(settings)) return Task.CompletedTask;
        if (bool.TryParse(settings, out bool broadcast))
        {
            if (UseArtNetBroadcast != broadcast)
            {
                UseArtNetBroadcast = broadcast;
                UseArtNetBroadcastChanged?.Invoke(this, broadcast);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// IPAddress.TryParse only checks that the text is a valid address; the original string is what
    /// gets stored and compared. Two different spellings of the same address therefore count as a
    /// change.
    /// </summary>
    private Task IpHandler(MqttApplicationMessage args, uint id)
    {
        string settings = args.ConvertPayloadToString()!;
        if (string.IsNullOrEmpty(settings)) return Task.CompletedTask;
        if (IPAddress.TryParse(settings, out var ip))
        {
            if (ArtNetIpAddress != settings)
            {
                ArtNetIpAddress = settings;
                ArtNetIpAddressChanged?.Invoke(this, settings);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Text that is not an int, for example "12.5" or a number beyond the int range, fails TryParse
    /// and is dropped without an event.
    /// </summary>
    private Task PartSizeHandler(MqttApplicationMessage args, uint id)
    {
        string settings = args.ConvertPayloadToString()!;
        if (string.IsNullOrEmpty(settings)) return Task.CompletedTask;
        if (int.TryParse(settings, out int partSiz))
        {
            if(PartSize != partSiz)
            {
                PartSize = partSiz;
                PartSizeChanged?.Invoke(this, PartSize);
            }
        }
        return Task.CompletedTask;
    }

    /// <summary>
    /// Same steps as PartSizeHandler, applied to Timeout.
    /// </summary>
    private Task TimeoutHandler(MqttApplicationMessage args, uint id)
    {
        string settings = args.ConvertPayloadToString()!;
        if (string.IsNullOrEmpty(settings)) return Task.CompletedTask;
        if (int.TryParse(settings, out int timeout))
        {
            if (Timeout != timeout)
            {
                Timeout = timeout;
                TimeoutChanged?.Invoke(this, Timeout);
            }
        }
        return Task.CompletedTask;
    }


    /// <summary>
    /// Unlike the other handlers, this payload is decompressed with ConvertPayloadFromZip before
    /// parsing. There is no equality check, so every non-null list replaces the stored one and
    /// raises the event, even when nothing differs. A JSON error is not caught here.
    /// </summary>
    private Task AvailableIpHandler(MqttApplicationMessage args, uint id)
    {
        var rawPayload = args.ConvertPayloadFromZip();

        if (string.IsNullOrEmpty(rawPayload)) return Task.CompletedTask;

        var availableIps = JsonSerializer.Deserialize<List<LanInfoDto>>(rawPayload, _jsonSerializerOptions);
        if (availableIps != null)
        {
            AvailableIp = availableIps;
            AvailableIpChanged?.Invoke(this, availableIps);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// The empty catch swallows every error, so a malformed payload leaves ServiceSettings
    /// unchanged and raises no event.
    /// </summary>
    private Task ServiceSettingsHandler(MqttApplicationMessage args, uint id)
    {
        try
        {
            // The Deserialize result is checked for null because a JSON "null" payload yields null
            // instead of throwing.
            ClientConfigDto? settings = JsonSerializer.Deserialize<ClientConfigDto?>(args.ConvertPayloadToString(), ControlXDTOSerizationContext.Default.ClientConfigDto);
            if (settings != null)
            {
                ServiceSettings = settings;
                ServiceSettingsChanged?.Invoke(this, ServiceSettings);
            }
        }
        catch { }
        return Task.CompletedTask;
    }
}
