using Avalonia.Media;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// By channel: every whole lamp (one profile's worth of channels) in the range gets the profile's
/// channel values.
/// </summary>
public class ByChannelTask : ByChannelTaskSettingsViewModel
{
    protected override string _headerKey => "ByChannelTask";

    public override IBrush Brush => Brushes.MediumOrchid;

    public ByChannelTask(ServiceModeUniverse serviceModeUniverse)
        : base(serviceModeUniverse)
    {
    }

    protected override void OnSettingsChanged()
    {
        Array.Clear(Frame);
        var channels = Channels;
        if (channels.Count > 0)
        {
            var end = Math.Min(RangeStart - 1 + RangeLenght, FrameSize);
            for (var lamp = Math.Max(RangeStart - 1, 0); lamp + channels.Count <= end; lamp += channels.Count)
            {
                for (var i = 0; i < channels.Count; i++)
                {
                    Frame[lamp + i] = (byte)channels[i].Value;
                }
            }
        }

        Universe.Update();
    }
}
