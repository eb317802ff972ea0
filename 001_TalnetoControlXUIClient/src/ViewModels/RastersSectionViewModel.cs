using System.Collections.ObjectModel;
using System.Reactive.Disposables;
using System.Reactive.Disposables.Fluent;
using Avalonia.Media.Imaging;
using Talneto.ControlX.Data.ProjectDto;
using Talneto.ControlX.UIClient.Service;
using Talneto.ControlX.UIClient.Service.Common.EventsArgs;
using Talneto.ControlX.UIClient.Utils;

namespace Talneto.ControlX.UIClient.ViewModels;

/// <summary>
/// The project's rasters, each drawn by BitmapRasterCreator. The service sends the whole set at
/// once, so every change rebuilds the list on the UI thread.
/// </summary>
public class RastersSectionViewModel : ServiceSection
{
    private readonly ControlXService _service;
    private readonly CompositeDisposable _subscriptions = new();

    protected override string _headerKey { get; set; } = "Rasters";

    public RastersSectionViewModel(ControlXService service)
    {
        _service = service;
        UiEvents.OnUi<CollectionChangedEventArgs<RasterDto>>(
                h => service.RastersChanged += h, h => service.RastersChanged -= h, _ => RefreshRasters())
            .DisposeWith(_subscriptions);
        RefreshRasters();
    }

    public ObservableCollection<RasterImage> Rasters { get; } = new();

    public override void Deactivate()
    {
        _subscriptions.Dispose();
        base.Deactivate();
    }

    private void RefreshRasters()
    {
        Rasters.Clear();
        foreach (var raster in _service.Rasters.OrderBy(raster => raster.Id))
            Rasters.Add(new RasterImage(raster.Id, raster.Width, raster.Height, BitmapRasterCreator.GetBitmap(raster)));
    }
}

/// <summary>
/// One raster as the section shows it: its id, size in cells and image.
/// </summary>
public record RasterImage(int Id, int Width, int Height, Bitmap? Image);
