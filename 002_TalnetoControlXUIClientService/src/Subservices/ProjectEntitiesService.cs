/*
 * Mirrors the project's rasters, universes and devices from MQTT topics into local dictionaries
 * and raises change events for them. It also publishes device edits, coordinates, descriptions and
 * universe data requests. Start must run first: it builds every topic string from
 * Constants.MqttRootTopic and the service id, and subscribes three handlers whose ids Stop later
 * uses to unsubscribe. Rasters and universes arrive together in one message and are replaced
 * wholesale, while devices arrive one per topic and are added, updated or removed individually.
 * Live universe data is requested for one universe id at a time, by a timer that republishes a
 * subscribe request every second.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Talneto.ControlX.Common;
using Talneto.ControlX.Common.Mqtt;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Service.Utils;

namespace Talneto.ControlX.UIClient.Service.Subservices;
internal class ProjectEntitiesService
{
    private readonly MqttMessageDispatcher _messageDispatcher;
    private readonly JsonSerializerOptions _jsonSerializerOptions;
    /// <summary>
    /// Period, in milliseconds, at which OnUniverseDataTimer republishes the subscribe request
    /// while a universe is selected.
    /// </summary>
    private const int SubscribeToUniverseDataConfirmInterval = 1000;

    /// <summary>
    /// Prefix only: SubscribeCore appends the universe id and "/on". With service id svc and
    /// universe 5 it yields &lt;root&gt;/svc/ccx/project/universes/5/on.
    /// </summary>
    private const string UniverseDataSubscribeTopic = "{0}/{1}/ccx/project/universes/";
    /// <summary>
    /// The + wildcard matches one level, the universe id, which UniverseDataHandler reads back as
    /// the second-to-last topic segment.
    /// </summary>
    private const string UniverseDataReceiveTopic = "{0}/{1}/ccx/project/universes/+/data";

    private const string CadInfoTopicPattern = "{0}/{1}/ccx/project/lcad_info";
    private const string CoordinatesOnProjectTopicPattern = "{0}/{1}/ccx/project/coordinates/on";
    private const string DescriptionOnProjectTopicPattern = "{0}/{1}/ccx/project/description/on";

    /// <summary>
    /// The + wildcard matches exactly one level, so the add and delete topics below are also
    /// delivered to DevicesHandler but dropped there because their last segment is not a number;
    /// the two-level 0/edit topic is not matched at all.
    /// </summary>
    private const string DevicesInfoTopicPattern = "{0}/{1}/ccx/project/devices/+";
    private const string DevicesInfoEditTopicPattern = "{0}/{1}/ccx/project/devices/0/edit";
    private const string DevicesInfoDeleteTopicPattern = "{0}/{1}/ccx/project/devices/delete";
    private const string DevicesInfoAddTopicPattern = "{0}/{1}/ccx/project/devices/add";

    //Common topics
    private string _universeDataSubscribeTopic = string.Empty;
    private string _universeDataReceiveTopic = string.Empty;
    private string _coordinatesOnProjectTopic = string.Empty;
    private string _descriptionOnProjectTopic = string.Empty;

    // Rasters&Universes topics
    private string _cadInfoTopic = string.Empty;
    private string _devicesInfoTopic = string.Empty;

    // Devices topics
    private string _devicesInfoEditTopic = string.Empty;
    private string _devicesInfoDeleteTopic = string.Empty;
    private string _devicesInfoAddTopic = string.Empty;

    /// <summary>
    /// Identifiers returned by the dispatcher for the three subscriptions; Stop passes them back to
    /// unsubscribe.
    /// </summary>
    private uint _universeDataReceiveTopicId;
    private uint _cadInfoTopicId;
    private uint _devicesInfoTopicId;

    /// <summary>
    /// Keyed by RasterDto.Id and rebuilt in full by CadInfoHandler on every message.
    /// </summary>
    private readonly Dictionary<int, RasterDto> _rasters = [];

    /// <summary>
    /// Keyed by UniverseDto.UId cast to int and rebuilt in full by CadInfoHandler.
    /// </summary>
    private readonly Dictionary<int, UniverseDto> _universes = [];

    /// <summary>
    /// Keyed by the device id parsed from the topic, not from the payload, and maintained entry by
    /// entry by DevicesHandler.
    /// </summary>
    private readonly Dictionary<int, DeviceDto> _devices = [];

    /// <summary>
    /// Each access copies the values into a new list, so callers may change that list freely, but
    /// its items are the same instances the handlers later mutate.
    /// </summary>
    public List<RasterDto> Rasters => [.. _rasters.Values];

    public List<UniverseDto> Universes => [.. _universes.Values];

    public List<DeviceDto> Devices => [.. _devices.Values];

    public event EventHandler<CollectionChangedEventArgs<RasterDto>>? RastersChanged;
    public event EventHandler<CollectionChangedEventArgs<UniverseDto>>? UniversesChanged;
    public event EventHandler<CollectionChangedEventArgs<DeviceDto>>? DevicesChanged;
    public event EventHandler<UniverseDataEventArgs>? UniverseDataReceived;

    public ProjectEntitiesService(MqttMessageDispatcher messageDispatcher, JsonSerializerOptions jsonSerializerOptions)
    {
        _messageDispatcher = messageDispatcher;
        // Timer(TimerCallback) starts with an infinite due time and period, so nothing fires until
        // SubscribeToUniverseData sets a schedule.
        _universeDataTimer = new Timer(OnUniverseDataTimer);
        _jsonSerializerOptions = jsonSerializerOptions;
    }

    private readonly Timer _universeDataTimer;
    private int _universeDataId;

    /// <summary>
    /// Must be async void to match TimerCallback, and an exception escaping an async void method
    /// would be rethrown on the thread pool, so publishing errors are swallowed here.
    /// _universeDataId is read on each tick, so a later SubscribeToUniverseData call redirects the
    /// next request to the new universe.
    /// </summary>
    private async void OnUniverseDataTimer(object? state)
    {
        try
        {
            await SubscribeCore(_universeDataId, "1");
        }
        catch (Exception)
        { }
    }

    public async Task SetCoordinates(string coords)
    {
        await _messageDispatcher.PublishStringAsync(_coordinatesOnProjectTopic, coords);
    }

    public async Task SetDescription(string description)
    {
        await _messageDispatcher.PublishStringAsync(_descriptionOnProjectTopic, description);
    }

    public async Task SubscribeToUniverseData(int universeId)
    {
        _universeDataId = universeId;
        // Due time 0 fires the first request at once, and then one follows every 1000 ms. Only one
        // universe can be followed at a time because the id lives in a single field.
        _universeDataTimer.Change(0, SubscribeToUniverseDataConfirmInterval);
        await Task.CompletedTask;
    }

    public async Task UnsubscribeFromUniverseData(int universeId)
    {
        _universeDataId = 0;
        // -1 is Timeout.Infinite for both the due time and the period, which stops further ticks.
        _universeDataTimer.Change(-1, -1);
        await Task.CompletedTask;
    }

    /// <summary>
    /// Publishes to the prefix plus "{id}/on". The timer passes "1" as the payload; the default is
    /// null.
    /// </summary>
    private async Task SubscribeCore(int universeId, string payload = null)
    {
        var topic = _universeDataSubscribeTopic + $"{universeId}/on";
        await _messageDispatcher.PublishStringAsync(topic, payload);
    }

    public async Task Start(string serviceId)
    {
        // Until this runs, every topic field is an empty string, so publishing methods called
        // before Start use empty topics.
        _cadInfoTopic = string.Format(CadInfoTopicPattern, Constants.MqttRootTopic, serviceId);
        _cadInfoTopicId = await _messageDispatcher.Subscribe(_cadInfoTopic, CadInfoHandler);

        _universeDataSubscribeTopic = string.Format(UniverseDataSubscribeTopic, Constants.MqttRootTopic, serviceId);
        _universeDataReceiveTopic = string.Format(UniverseDataReceiveTopic, Constants.MqttRootTopic, serviceId);
        _universeDataReceiveTopicId = await _messageDispatcher.Subscribe(_universeDataReceiveTopic, UniverseDataHandler);

        _coordinatesOnProjectTopic = string.Format(CoordinatesOnProjectTopicPattern, Constants.MqttRootTopic, serviceId);
        _descriptionOnProjectTopic = string.Format(DescriptionOnProjectTopicPattern, Constants.MqttRootTopic, serviceId);

        _devicesInfoEditTopic = string.Format(DevicesInfoEditTopicPattern, Constants.MqttRootTopic, serviceId);
        _devicesInfoDeleteTopic = string.Format(DevicesInfoDeleteTopicPattern, Constants.MqttRootTopic, serviceId);
        _devicesInfoAddTopic = string.Format(DevicesInfoAddTopicPattern, Constants.MqttRootTopic, serviceId);

        _devicesInfoTopic = string.Format(DevicesInfoTopicPattern, Constants.MqttRootTopic, serviceId);
        _devicesInfoTopicId = await _messageDispatcher.Subscribe(_devicesInfoTopic, DevicesHandler);
    }

    /// <summary>
    /// The three subscriptions are dropped and the universe data keep-alive timer is stopped.
    /// </summary>
    public async Task Stop()
    {
        _universeDataTimer.Change(-1, -1);
        await _messageDispatcher.Unsubscribe(_cadInfoTopicId);
        await _messageDispatcher.Unsubscribe(_universeDataReceiveTopicId);
        await _messageDispatcher.Unsubscribe(_devicesInfoTopicId);
    }

    public async Task Update(DeviceDto deviceDto)
    {
        // Only a device already in the cache is sent. Its cached instance is overwritten with the
        // new name, address and universes before publishing, so the local copy changes without
        // waiting for a message on the devices topic. An unknown id publishes nothing.
        if (_devices.TryGetValue(deviceDto.Id, out var dto))
        {
            dto.IPAddress = deviceDto.IPAddress;
            dto.Name = deviceDto.Name;
            dto.Universes = deviceDto.Universes;

            var json = JsonSerializer.Serialize(dto, _jsonSerializerOptions);
            await _messageDispatcher.PublishStringAsync(_devicesInfoEditTopic, json);
        }
    }

    public async Task Delete(DeviceDto dto)
    {
        await DeleteDevice(dto.Id);
    }

    public async Task DeleteDevice(int id)
    {
        // The payload is the bare id as decimal text, not JSON; for example, id 12 is sent as
        // "12".
        await _messageDispatcher.PublishStringAsync(_devicesInfoDeleteTopic, id.ToString());
    }

    public async Task Add(DeviceDto dto)
    {
        // The device is not added locally; it appears in _devices only when DevicesHandler
        // receives it on a numbered devices topic.
        var json = JsonSerializer.Serialize(dto, _jsonSerializerOptions);
        await _messageDispatcher.PublishStringAsync(_devicesInfoAddTopic, json);
    }

    private Task DevicesHandler(MQTTnet.MqttApplicationMessage args, uint identifier)
    {
        var temp = args.Topic.Split('/');
        if (temp.Length > 0)
        {
            // For <root>/svc/ccx/project/devices/7 the last segment gives 7. Non-numeric endings
            // such as add or delete end here with nothing done.
            if (int.TryParse(temp[^1], out var id))
            {
                var data = ZipHelper.ConvertPayloadFromZip(args);

                // An empty payload removes the device. The event's OldItem is a new object
                // carrying only the Id, and no event is raised if the id was not cached.
                if (string.IsNullOrEmpty(data))
                {
                    if (_devices.ContainsKey(id))
                    {
                        var dsto = _devices[id];
                        _devices.Remove(id);

                        DevicesChanged?.Invoke(this, new CollectionChangedEventArgs<DeviceDto>
                        {
                            OldItem = new DeviceDto() { Id = id },
                            Reason = CollectionChangedReason.Removed,
                        });
                    }
                }
                else
                {
                    try
                    {
                        var dto = JsonSerializer.Deserialize<DeviceDto>(data, _jsonSerializerOptions);
                        if (dto != null)
                        {
                            var reason = CollectionChangedReason.None;
                            DeviceDto? info;
                            // An existing device is mutated in place, so references already handed
                            // out through Devices see the new values. A new id gets a fresh
                            // instance whose Id comes from the topic.
                            if (_devices.TryGetValue(id, out info))
                            {
                                info.Name = dto.Name;
                                info.IPAddress = dto.IPAddress;
                                info.Universes = dto.Universes;

                                reason = CollectionChangedReason.Updated;
                            }
                            else
                            {
                                info = new DeviceDto()
                                {
                                    Id = id,
                                    Name = dto.Name,
                                    IPAddress = dto.IPAddress,
                                    Universes = dto.Universes,
                                };
                                _devices.Add(id, info);
                                reason = CollectionChangedReason.Add;
                            }

                            DevicesChanged?.Invoke(this, new CollectionChangedEventArgs<DeviceDto>
                            {
                                NewItem = info,
                                Reason = reason,
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        // Deserialization failures are only written to the console; the cache is
                        // left unchanged and no event is raised.
                        System.Console.WriteLine(ex);
                    }
                }
            }
        }

        return Task.CompletedTask;
    }


    private Task CadInfoHandler(MQTTnet.MqttApplicationMessage args, uint id)
    {
        var data = ZipHelper.ConvertPayloadFromZip(args);

        if (!string.IsNullOrEmpty(data))
        {
            try
            {
                var dto = JsonSerializer.Deserialize<ProjectComposeDto>(data, _jsonSerializerOptions);
                if (dto != null)
                {
                    // Both collections are cleared and refilled from one message, and each raises
                    // a single Refresh event without item details. Dictionary.Add throws on a
                    // repeated key, so a duplicate raster Id jumps to the catch with _rasters
                    // partly filled, RastersChanged not raised and universes untouched.
                    _rasters.Clear();
                    dto.Rasters.ForEach(x => _rasters.Add(x.Id, x));
                    RastersChanged?.Invoke(this, new CollectionChangedEventArgs<RasterDto>
                    {
                        Reason = CollectionChangedReason.Refresh,
                    });

                    _universes.Clear();
                    dto.Universes.ForEach(x => _universes.Add((int)x.UId, x));
                    UniversesChanged?.Invoke(this, new CollectionChangedEventArgs<UniverseDto>
                    {
                        Reason = CollectionChangedReason.Refresh,
                    });
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        return Task.CompletedTask;
    }

    private Task UniverseDataHandler(MQTTnet.MqttApplicationMessage args, uint identifier)
    {
        var temp = args.Topic.Split('/');
        // For <root>/svc/ccx/project/universes/5/data the second-to-last segment gives universe 5.
        if (temp.Length > 2)
        {
            if (int.TryParse(temp[^2], out var id))
            {
                // Unlike the other handlers, the payload is passed on as raw bytes without
                // ZipHelper decoding, copied into a new array for the event.
                byte[] data = args.Payload.ToArray();

                var dto = new UniverseDataEventArgs()
                {
                    UniverseId = id,
                    Data = data,
                };
                UniverseDataReceived?.Invoke(this, dto);
            }
        }
        return Task.CompletedTask;
    }
}
