/*
 * Exposes update information as a single LastVersion string.
 */
namespace Talneto.ControlX.UIClient.ViewModels.Utils;

public interface ICxUpdateInfo
{
    string LastVersion { get; }
}
