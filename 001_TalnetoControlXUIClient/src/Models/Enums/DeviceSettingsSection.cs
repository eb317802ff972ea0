/*
 * Names the parts of a device's settings, General through Creation.
 */
namespace Talneto.ControlX.UIClient.Models.Enums
{
    public enum DeviceSettingsSection
    {
        General,
        Connections,
        System,
        Platform,
        Services,
        Creation
    }
}
