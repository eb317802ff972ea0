using Avalonia.Media;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// Running fire: one channel of the range is lit at Brightness, all others are 0; each tick (or
/// step) moves it one channel on, wrapping at the end of the range.
/// </summary>
public partial class RunningFireSettingsViewModel : TimerServiceTaskViewModel
{
    [Reactive] private int _brightness = 255;

    /// <summary>The lit channel, counted from the start of the range.</summary>
    [Reactive] private int _position;

    protected override string _headerKey => "RunningFireTask";

    public override IBrush Brush => Brushes.OrangeRed;

    public RunningFireSettingsViewModel(ServiceModeUniverse serviceModeUniverse)
        : base(serviceModeUniverse)
    {
        this.WhenAnyValue(
                viewModel => viewModel.Brightness,
                viewModel => viewModel.RangeStart,
                viewModel => viewModel.RangeLenght)
            .Subscribe(_ => Send());
    }

    protected override void OnTimerHandler()
    {
        StepForward();
    }

    [ReactiveCommand]
    private void StepForward()
    {
        Position = (Position + 1) % Math.Max(1, RangeLenght);
        Send();
    }

    [ReactiveCommand]
    private void StepBackward()
    {
        Position = (Position + Math.Max(1, RangeLenght) - 1) % Math.Max(1, RangeLenght);
        Send();
    }

    /// <summary>Back to the first channel of the range.</summary>
    [ReactiveCommand]
    private void Reset()
    {
        Position = 0;
        Send();
    }

    private void Send()
    {
        Array.Clear(Frame);
        var channel = RangeStart - 1 + (Position % Math.Max(1, RangeLenght));
        if (channel >= 0 && channel < FrameSize)
        {
            Frame[channel] = (byte)Brightness;
        }

        Universe.Update();
    }
}
