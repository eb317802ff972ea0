/*
 * Possible outcomes of a broker login attempt, returned by LoginAsync.
 */
namespace Talneto.ControlX.UIClient.Service.Common;

public enum MqttLoginResult
{
    Success,
    Error,
    BadUsernameOrPassword,
    NotAuthorized,
    Canceled,
}
