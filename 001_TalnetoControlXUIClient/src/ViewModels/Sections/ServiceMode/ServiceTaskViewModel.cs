using Avalonia.Media;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.LocalizationService.Core.Localization;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

/// <summary>
/// One service-mode task: it builds a 512-byte DMX frame (channel index = address - 1) from its
/// settings and sends it through the <see cref="ServiceModeUniverse"/> to the target universes;
/// the controller's echo of the live output comes back into <see cref="Buffer"/>.
/// </summary>
public abstract partial class ServiceTaskViewModel : ViewModelBase
{
    public const int FrameSize = 512;

    protected readonly ServiceModeUniverse Universe;

    /// <summary>The frame of the tasks that do not keep their own.</summary>
    protected readonly byte[] Frame = new byte[FrameSize];

    /// <summary>First channel of the range, 1-based.</summary>
    [Reactive] private int _rangeStart = 1;

    /// <summary>Number of channels in the range.</summary>
    [Reactive] private int _rangeLenght = 12;

    protected ServiceTaskViewModel(ServiceModeUniverse serviceModeUniverse)
    {
        Universe = serviceModeUniverse;
        Buffer = Enumerable.Range(1, FrameSize).Select(address => new ServiceModeAddressViewModel { Address = address }).ToArray();
        this.WhenAnyValue(viewModel => viewModel.RangeStart).Subscribe(_ => this.RaisePropertyChanged(nameof(RangeLenghtMaximum)));
        this.WhenAnyValue(viewModel => viewModel.RangeLenght).Subscribe(_ => this.RaisePropertyChanged(nameof(RangeStartMaximum)));
    }

    /// <summary>Each bound of the range follows the other, so start + length - 1 stays within the frame.</summary>
    public int RangeStartMaximum => FrameSize + 1 - RangeLenght;

    public int RangeLenghtMaximum => FrameSize + 1 - RangeStart;

    protected abstract string _headerKey { get; }

    public string Header => LocalizationManager.Localizer[_headerKey];

    /// <summary>The task's colour: border of its controls.</summary>
    public virtual IBrush Brush => Brushes.Gray;

    /// <summary>The live output as the controller echoes it, one cell per address.</summary>
    public IReadOnlyList<ServiceModeAddressViewModel> Buffer { get; }

    public virtual byte[] GetBuffer()
    {
        return Frame;
    }

    public virtual void SetBuffer(byte[] buffer)
    {
        for (var i = 0; i < Math.Min(buffer.Length, FrameSize); i++)
        {
            Buffer[i].Value = buffer[i];
        }
    }

    /// <summary>Stops what the task does on its own (the timer of timer tasks).</summary>
    public virtual void Stop()
    {
    }
}
