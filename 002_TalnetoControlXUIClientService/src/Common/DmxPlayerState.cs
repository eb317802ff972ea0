namespace Talneto.ControlX.UIClient.Service.Common;

/// <summary>
/// State of the controller's player, carried as integer text on …/v1/state/dmx.
/// </summary>
public enum DmxPlayerState
{
    Stopped = 0,
    Playing = 1,
    Paused = 2,
}
