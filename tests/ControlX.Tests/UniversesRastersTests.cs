/*
 * Tests the Universes and Rasters sections that the app's section factory builds for the
 * controller's service "hall". Section logs in, opens the service, waits for four universes and
 * three rasters, then creates the named section and checks its type. Values parses the 512 cells
 * of the buffer, and IsStandInFrame recognises the controller's generated frames, so tests can
 * tell a live frame from an empty or stale buffer. The controller's watched universes show which
 * universes the client is still keeping subscribed.
 */
using System.Globalization;
using System.Reactive.Linq;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.Extensions.DependencyInjection;
using SkiaSharp;
using Talneto.ControlX.UIClient.Factories;
using Talneto.ControlX.UIClient.Utils;
using Talneto.ControlX.UIClient.ViewModels;
using Talneto.ControlX.UIClient.Views;
using Talneto.ControlX.UIClient.Views.Sections;

namespace ControlX.Tests;

/// <summary>The Universes and Rasters sections against the in-process stand-in's project.</summary>
public class UniversesRastersTests : StandInSession
{
    /// <summary>
    /// The base starts only the controller; Section sets Service itself, so DisposeAsync stops it.
    /// </summary>
    protected override Setup Prepare => Setup.Host;

    /// <summary>A section made by the app's factory for the stand-in's service, once the project layout has arrived.</summary>
    private async Task<T> Section<T>(string name) where T : ServiceSection
    {
        await LogIn();
        Service = await Client.CreateControlXService("hall");
        await TestWait.Until(() => Service.Universes.Count == 4 && Service.Rasters.Count == 3);
        // The factory gets an empty service provider.
        return Assert.IsType<T>(ServiceSectionFactory.ForService(Service, new ServiceCollection().BuildServiceProvider()).Create(name));
    }

    private static int[] Values(UniversesSectionViewModel section, NumberStyles style = NumberStyles.Integer) =>
        section.Buffer.Items.Select(item => int.Parse(item.Value.TrimEnd('%'), style, CultureInfo.InvariantCulture)).ToArray();

    /// <summary>Channel i of the stand-in's frames is (i * 29 + frame * 16 + uid * 40) % 256.</summary>
    private static bool IsStandInFrame(int[] values) =>
        values.Any(v => v != 0) && values.Zip(values.Skip(1)).All(p => (p.Second - p.First + 256) % 256 == 29);

    [AvaloniaFact]
    public async Task Universes_list_matches_the_stand_ins_project()
    {
        var section = await Section<UniversesSectionViewModel>("Universes");

        // The section lists the project's universe ids in ascending order.
        Assert.Equal(Host.Project.Compose.Universes.Select(u => (int)u.UId).Order(), section.Universes.Select(u => u.Id));
        // Used addresses are the channels of the lamps the rasters put on each universe: 32 and 28 RGB lamps, 16 white ones, none.
        Assert.Equal([96, 84, 16, 0], section.Universes.Select(u => u.UsedAddresses));
        // Every universe has 512 addresses, and the buffer shows one cell for each.
        Assert.All(section.Universes, u => Assert.Equal(512, u.MaxAddresses));
        Assert.Equal(512, section.Buffer.Items.Count);
    }

    [AvaloniaFact]
    public async Task Selected_universe_receives_changing_frames_and_closing_stops_them()
    {
        var section = await Section<UniversesSectionViewModel>("Universes");

        section.SelectedUniverse = section.Universes.Single(u => u.Id == 2);
        await TestWait.Until(() => IsStandInFrame(Values(section)));
        var first = Values(section);
        // A second, different frame shows the buffer keeps updating, not that it was filled once.
        await TestWait.Until(() => !Values(section).SequenceEqual(first) && IsStandInFrame(Values(section)));
        // Only universe 2 is watched by the controller.
        Assert.Equal([2], Host.Project.WatchedUniverses);

        await section.CloseUniverseCommand.Execute();
        Assert.Null(section.SelectedUniverse);
        // Closing at once resets every cell to "000".
        Assert.All(section.Buffer.Items, item => Assert.Equal("000", item.Value));
        // The stand-in stops sending once the keep-alives stop (3 s after the last one).
        await TestWait.Until(() => Host.Project.WatchedUniverses.Count == 0, 6000);
        await Task.Delay(500);
        // Half a second later, no late frame has filled the cells again.
        Assert.All(section.Buffer.Items, item => Assert.Equal("000", item.Value));
    }

    [AvaloniaFact]
    public async Task Switching_the_universe_moves_the_subscription()
    {
        var section = await Section<UniversesSectionViewModel>("Universes");

        section.SelectedUniverse = section.Universes.Single(u => u.Id == 1);
        await TestWait.Until(() => Host.Project.WatchedUniverses.Contains(1));
        section.SelectedUniverse = section.Universes.Single(u => u.Id == 3);
        // Universe 1's keep-alives stop, so only universe 3 stays watched.
        await TestWait.Until(() => Host.Project.WatchedUniverses.SequenceEqual([3]), 6000);
        // Frames from universe 3 then fill the buffer.
        await TestWait.Until(() => IsStandInFrame(Values(section)));
    }

    [AvaloniaFact]
    public async Task Format_switch_shows_the_same_frame_in_hex_and_percent()
    {
        var section = await Section<UniversesSectionViewModel>("Universes");
        section.SelectedUniverse = section.Universes.Single(u => u.Id == 1);
        await TestWait.Until(() => IsStandInFrame(Values(section)));

        section.SelectedDataFormat = DataFormat.Hex;
        // Hex cells are two uppercase hex digits.
        Assert.All(section.Buffer.Items, item => Assert.Matches("^[0-9A-F]{2}$", item.Value));
        await TestWait.Until(() => IsStandInFrame(Values(section, NumberStyles.HexNumber)));

        // No await between reading the hex values and switching, so no new frame comes in between.
        var hex = Values(section, NumberStyles.HexNumber);
        section.SelectedDataFormat = DataFormat.Percent;
        Assert.All(section.Buffer.Items, item => Assert.EndsWith("%", item.Value));
        // Each percent value is v * 100 / 255 rounded half away from zero; for example, 128 gives
        // 50.196, which rounds to 50.
        Assert.Equal(hex.Select(v => (int)Math.Round(v * 100.0 / 255, MidpointRounding.AwayFromZero)), Values(section));
    }

    [AvaloniaFact]
    public async Task Colorized_cells_take_their_lamps_colour_and_other_cells_are_grey()
    {
        var section = await Section<UniversesSectionViewModel>("Universes");
        section.SelectedUniverse = section.Universes.Single(u => u.Id == 1);
        await TestWait.Until(() => IsStandInFrame(Values(section)));

        section.IsColorized = true;
        var values = Values(section);
        // Reads the solid brush colour that the cell's background carries.
        Color Background(int channel) => Assert.IsAssignableFrom<ISolidColorBrush>(section.Buffer.Items[channel].Background).Color;
        // Lamp 2 of raster 1 is the RGB lamp on channels 3-5 (0-based).
        var lamp = Color.FromRgb((byte)values[3], (byte)values[4], (byte)values[5]);
        Assert.Equal([lamp, lamp, lamp], new[] { Background(3), Background(4), Background(5) });
        // Channel 200 belongs to no lamp: grey from its own value.
        Assert.Equal(Color.FromRgb((byte)values[200], (byte)values[200], (byte)values[200]), Background(200));
    }

    [AvaloniaFact]
    public async Task Raster_bitmap_has_the_footprint_cells_set()
    {
        var section = await Section<RastersSectionViewModel>("Rasters");

        Assert.Equal([1, 2, 3], section.Rasters.Select(r => r.Id));
        // Raster 2 is the 10 × 6 frame: border cells are in its footprint, inner cells are not.
        var raster = section.Rasters.Single(r => r.Id == 2);
        // The bitmap is saved as PNG and decoded with SkiaSharp so its pixels can be read; the
        // stream is rewound before decoding.
        var image = Assert.IsType<Avalonia.Media.Imaging.Bitmap>(raster.Image);
        using var stream = new MemoryStream();
        image.Save(stream, new Avalonia.Media.Imaging.PngBitmapEncoderOptions());
        stream.Position = 0;
        using var pixels = SKBitmap.Decode(stream);
        // Each cell takes RasterElementSize + 1 pixels in both directions.
        var step = BitmapRasterCreator.RasterElementSize + 1;
        Assert.Equal((10 * step, 6 * step), (pixels.Width, pixels.Height));
        // Samples the centre pixel of a cell.
        SKColor Cell(int column, int row) => pixels.GetPixel(column * step + step / 2, row * step + step / 2);
        Assert.NotEqual(0, Cell(0, 0).Alpha);
        Assert.NotEqual(0, Cell(9, 5).Alpha);
        Assert.NotEqual(0, Cell(0, 3).Alpha);
        // Corner and edge cells are opaque; the inner cell (4, 2) is fully transparent.
        Assert.Equal(0, Cell(4, 2).Alpha);
    }

    [AvaloniaFact]
    public async Task Both_section_views_load_through_the_view_locator()
    {
        var universes = await Section<UniversesSectionViewModel>("Universes");
        var rasters = Assert.IsType<RastersSectionViewModel>(
            ServiceSectionFactory.ForService(Service!, new ServiceCollection().BuildServiceProvider()).Create("Rasters"));
        // A plain window: the app's main window would add a second main dialog host beside other tests' windows.
        var host = new ContentControl { Content = universes };
        var window = Show(host, 1200, 800);

        var universesView = window.GetVisualDescendants().OfType<UniversesSectionView>().Single();
        var list = universesView.GetVisualDescendants().OfType<ListBox>().Single(l => l.Name == "UniversesList");
        Assert.Equal(4, list.ItemCount);
        // Selecting through the view's list must update SelectedUniverse through its binding.
        list.SelectedIndex = 0;
        Dispatcher.UIThread.RunJobs();
        Assert.Same(universes.Universes[0], universes.SelectedUniverse);
        // The cell grid is the only ItemsControl in the view that is neither a ListBox nor a
        // ComboBox.
        var cells = universesView.GetVisualDescendants().OfType<ItemsControl>().Single(c => c is not ListBox && c is not ComboBox);
        Assert.Equal(512, cells.ItemCount);
        // The universe is closed before the content swap, which ends its subscription.
        await universes.CloseUniverseCommand.Execute();

        host.Content = rasters;
        // Changing the content lets the view locator build the Rasters view.
        Dispatcher.UIThread.RunJobs();
        var rastersView = window.GetVisualDescendants().OfType<RastersSectionView>().Single();
        // Each of the three rasters shows an image with a source.
        Assert.Equal(3, rastersView.GetVisualDescendants().OfType<Image>().Count(i => i.Source != null));
        window.Close();
    }
}
