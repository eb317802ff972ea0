namespace Talneto.ControlX.UIClient.Service.Common.EventsArgs;

/// <summary>
/// Progress of a file transfer: CurrentPart counts from 1 up to TotalParts.
/// </summary>
public class UploadProgressArgs : EventArgs
{
    public int CurrentPart { get; set; }

    public int TotalParts { get; set; }
}
