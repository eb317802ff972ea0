/*
 * Enumerates three data formats: Decimal, Hex and Percent.
 */
namespace Talneto.ControlX.UIClient.Utils;

public enum DataFormat
{
	Decimal,
	Hex,
	Percent
}
