using System.Collections.ObjectModel;
using System.Globalization;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Avalonia.Media;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Utils;
using Talneto.ControlX.UIClient.ViewModels.Entities;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The project's universes and the live DMX data of the selected one. Selecting a universe starts
/// its data subscription; closing it or selecting another stops it. Service events arrive on MQTT
/// threads and are applied on the UI thread.
/// </summary>
public partial class UniversesSectionViewModel : ServiceSection
{
    private readonly ControlXService _service;
    private readonly CompositeDisposable _subscriptions = new();
    private readonly byte[] _data = new byte[UniverseViewModel.UniverseSize];
    private List<LampViewModel> _lamps = [];
    private UniverseViewModel? _selectedUniverse;

    [Reactive] private bool _isColorized;
    [Reactive] private DataFormat _selectedDataFormat;

    protected override string _headerKey { get; set; } = "Universes";

    public UniversesSectionViewModel(ControlXService service)
    {
        _service = service;

        UiEvents.OnUi<CollectionChangedEventArgs<UniverseDto>>(
                h => service.UniversesChanged += h, h => service.UniversesChanged -= h, _ => RefreshUniverses())
            .DisposeWith(_subscriptions);
        UiEvents.OnUi<UniverseDataEventArgs>(
                h => service.UniversesDataReceived += h, h => service.UniversesDataReceived -= h, OnData)
            .DisposeWith(_subscriptions);
        this.WhenAnyValue(x => x.IsColorized).Subscribe(_ => UpdateBuffer()).DisposeWith(_subscriptions);
        this.WhenAnyValue(x => x.SelectedDataFormat).Subscribe(_ => UpdateBuffer()).DisposeWith(_subscriptions);

        // Universes that arrived before the subscription are read here; the event brings the rest.
        RefreshUniverses();
    }

    public ObservableCollection<UniverseViewModel> Universes { get; } = new();

    public IReadOnlyList<DataFormat> DataFormats { get; } = Enum.GetValues<DataFormat>();

    public UniverseBuffer Buffer { get; } = new();

    /// <summary>
    /// Changing the universe stops the old one's data and starts the new one's (one at a time).
    /// </summary>
    public UniverseViewModel? SelectedUniverse
    {
        get => _selectedUniverse;
        set
        {
            if (_selectedUniverse == value)
                return;
            var old = _selectedUniverse;
            this.RaiseAndSetIfChanged(ref _selectedUniverse, value);
            if (old != null)
                _ = _service.UnsubscribeFromUniverseData(old.Id);
            Array.Clear(_data);
            _lamps = value == null ? [] : LampsOf(value.Id).Select(lamp => new LampViewModel(lamp)).ToList();
            UpdateBuffer();
            if (value != null)
                _ = _service.SubscribeToUniverseData(value.Id);
        }
    }

    [ReactiveCommand]
    private void CloseUniverse() => SelectedUniverse = null;

    public override void Deactivate()
    {
        _subscriptions.Dispose();
        SelectedUniverse = null;
        base.Deactivate();
    }

    /// <summary>
    /// Lamps are not a service collection of their own: the rasters carry them.
    /// </summary>
    private IEnumerable<LampDto> LampsOf(int universeId) =>
        _service.Rasters.SelectMany(raster => raster.Lamps ?? []).Where(lamp => lamp.UniverseId == universeId);

    private void RefreshUniverses()
    {
        var selectedId = SelectedUniverse?.Id;
        Universes.Clear();
        foreach (var universe in _service.Universes.OrderBy(universe => universe.UId))
            Universes.Add(new UniverseViewModel(universe.UId,
                LampsOf(universe.UId).Sum(lamp => lamp.PixelColors.Count * lamp.PixelsCount)));
        SelectedUniverse = Universes.FirstOrDefault(universe => universe.Id == selectedId);
    }

    private void OnData(UniverseDataEventArgs e)
    {
        if (SelectedUniverse?.Id != e.UniverseId)
            return;
        Array.Clear(_data);
        Array.Copy(e.Data, _data, Math.Min(e.Data.Length, _data.Length));
        UpdateBuffer();
    }

    private void UpdateBuffer()
    {
        var colors = IsColorized ? Colorize() : null;
        for (var i = 0; i < _data.Length; i++)
        {
            var item = Buffer.Items[i];
            item.Value = Format(_data[i]);
            if (colors == null)
                continue;
            item.Background = new SolidColorBrush(colors[i]);
            item.Foreground = colors[i].R * 0.3 + colors[i].G * 0.59 + colors[i].B * 0.11 > 140 ? Brushes.Black : Brushes.White;
        }
    }

    /// <summary>
    /// Each channel gets the colour of the lamp pixel it drives; channels of no lamp are grey from
    /// their own value, as a one-channel lamp is.
    /// </summary>
    private Color[] Colorize()
    {
        var colors = _data.Select(value => Color.FromRgb(value, value, value)).ToArray();
        foreach (var lamp in _lamps)
        {
            var pixels = lamp.GetColors(_data);
            for (var pixel = 0; pixel < pixels.Length; pixel++)
                for (var channel = 0; channel < lamp.PixelColors.Count; channel++)
                    colors[lamp.Address + pixel * lamp.PixelColors.Count + channel] = pixels[pixel];
        }
        return colors;
    }

    private string Format(byte value) => SelectedDataFormat switch
    {
        DataFormat.Hex => value.ToString("X2", CultureInfo.InvariantCulture),
        DataFormat.Percent => (value * 100.0 / 255).ToString("0", CultureInfo.InvariantCulture) + "%",
        _ => value.ToString("000", CultureInfo.InvariantCulture),
    };
}
