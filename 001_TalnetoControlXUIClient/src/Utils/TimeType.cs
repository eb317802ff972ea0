/*
 * Enumerates three time kinds: Sunset, Sunrise, or a plain Time value.
 */
namespace Talneto.ControlX.UIClient.Utils;

public enum TimeType
{
    Sunset,

    Sunrise,

    Time
}
