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

		// A missing address sorts before any other, and equal to another missing one.
		return direct *
		       string.Compare(NormalizeIp(x?.IpAddress), NormalizeIp(y?.IpAddress));
	}


	private static string? NormalizeIp(string? ip)
	{
		return ip is null
			? null
			: string.Join(',', ip.Split('.').Select(part => part.PadLeft(3, '0')));
	}
}
