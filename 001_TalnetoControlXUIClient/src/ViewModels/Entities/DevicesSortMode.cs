/*
 * Two device sort orders: by IP, ascending or descending.
 */
namespace Talneto.ControlX.UIClient.ViewModels.Entities;

public enum DevicesSortMode
{
	IpAscending,
	IpDescending
}
