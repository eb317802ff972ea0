using Talneto.ControlX.UIClient.ViewModels.Entities;

namespace Talneto.ControlX.UIClient.ViewModels.Utils;

internal class DeviceComparer(DevicesSortMode mode = DevicesSortMode.IpAscending)
	: IComparer<DeviceViewModel>
{
	public int Compare(DeviceViewModel x, DeviceViewModel y)
	{
		var direct = mode == DevicesSortMode.IpAscending
			? 1
			: -1;

		return direct *
		       NormalizeIp(x?.IpAddress)?.CompareTo(NormalizeIp(y?.IpAddress)) ?? 1;
	}


	private static string? NormalizeIp(string? ip)
	{
		return ip is null
			? null
			: string.Join(',', ip.Split('.').Select(part => part.PadLeft(3, '0')));
	}
}
