using System.Reactive.Linq;
using Avalonia.Threading;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// A task that changes its frame on a timer: Speed is the period in milliseconds, each tick calls
/// <see cref="OnTimerHandler"/> on the UI thread.
/// </summary>
public abstract partial class TimerServiceTaskViewModel : ServiceTaskViewModel
{
    private IDisposable? _timer;

    [Reactive] private int _speed = 200;
    [Reactive] private bool _isRunning;

    protected TimerServiceTaskViewModel(ServiceModeUniverse serviceModeUniverse)
        : base(serviceModeUniverse)
    {
        // A new speed takes effect at once while running.
        this.WhenAnyValue(viewModel => viewModel.Speed)
            .Subscribe(_ =>
            {
                if (IsRunning)
                {
                    Start();
                }
            });
    }

    protected abstract void OnTimerHandler();

    [ReactiveCommand]
    private void Start()
    {
        _timer?.Dispose();
        _timer = Observable.Interval(TimeSpan.FromMilliseconds(Speed))
            .ObserveOn(new AvaloniaSynchronizationContext())
            .Subscribe(_ => OnTimerHandler());
        IsRunning = true;
    }

    [ReactiveCommand]
    public override void Stop()
    {
        OnPlayerStop();
    }

    protected void OnPlayerStop()
    {
        _timer?.Dispose();
        _timer = null;
        IsRunning = false;
    }
}
