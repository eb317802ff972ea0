using System.Net.NetworkInformation;

namespace Talneto.ControlX.Data.ServiceDto;

/// <summary>
/// One network interface of the controller (…/ccx/settings/available and the GetAvailableIps RPC).
/// </summary>
public record LanInfoDto(
    string Address,
    string Name,
    string Description,
    NetworkInterfaceType InterfaceType,
    OperationalStatus Status,
    long Speed,
    bool IsLoopback);
