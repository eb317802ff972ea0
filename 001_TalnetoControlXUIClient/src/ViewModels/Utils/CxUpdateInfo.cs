/*
 * Immutable record that carries a last-version string and exposes it through ICxUpdateInfo.
 */
namespace Talneto.ControlX.UIClient.ViewModels.Utils;

public record CxUpdateInfo : ICxUpdateInfo
{
    /// <summary>
    /// Starts as an empty string, not null, when no value is given at creation.
    /// </summary>
    public string LastVersion { get; init; } = string.Empty;
}
