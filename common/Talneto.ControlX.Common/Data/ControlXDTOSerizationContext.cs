using System.Text.Json.Serialization;
using Talneto.ControlX.Common.Mqtt.MqttFileExchanger;
using Talneto.ControlX.Common.MultiplayerDto;
using Talneto.ControlX.Common.SchedulerDto;
using Talneto.ControlX.Data.MultiplayerDto;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.Data.SchedulerDto;
using Talneto.ControlX.Data.ServiceDto;

namespace Talneto.ControlX.Data;

/// <summary>
/// Every type the client serializes or deserializes with its DTO options. No naming policy is
/// set, so JSON property names are the C# names (PascalCase) whether this context is used
/// directly or inside other options.
/// </summary>
[JsonSerializable(typeof(FileOperationData))]
[JsonSerializable(typeof(DmxGroupDto))]
[JsonSerializable(typeof(DmxPlayerTaskDto))]
[JsonSerializable(typeof(DeviceDto))]
[JsonSerializable(typeof(RasterDto))]
[JsonSerializable(typeof(UniverseDto))]
[JsonSerializable(typeof(ProjectComposeDto))]
[JsonSerializable(typeof(Talneto.ControlX.Data.ProjectDto.ProjectDto))]
[JsonSerializable(typeof(LampDto))]
[JsonSerializable(typeof(JobDto))]
[JsonSerializable(typeof(SchedulerJobDto))]
[JsonSerializable(typeof(TimeTriggerDto))]
[JsonSerializable(typeof(List<TimeTriggerDto>))]
[JsonSerializable(typeof(JobActionDto))]
[JsonSerializable(typeof(List<JobActionDto>))]
[JsonSerializable(typeof(ShedulerJobReorderDto))]
[JsonSerializable(typeof(LanInfoDto))]
[JsonSerializable(typeof(List<LanInfoDto>))]
[JsonSerializable(typeof(LicenseInfoDto))]
[JsonSerializable(typeof(HardwareInfoDto))]
[JsonSerializable(typeof(HistoryMessageDto))]
[JsonSerializable(typeof(List<HistoryMessageDto>))]
[JsonSerializable(typeof(ClientConfigDto))]
[JsonSerializable(typeof(ServiceModeDataDto))]
[JsonSerializable(typeof(List<int>))]
[JsonSerializable(typeof(int))]
[JsonSerializable(typeof(byte[]))]
public partial class ControlXDTOSerizationContext : JsonSerializerContext
{
}
