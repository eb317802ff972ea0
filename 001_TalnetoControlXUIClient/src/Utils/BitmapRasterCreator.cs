/*
 * Renders a raster's footprint as an Avalonia bitmap. Each footprint value packs a cell's column
 * in its low 16 bits and its row in the bits above, and each cell is drawn as a filled square. The
 * public overloads only choose the paint, either the shared grey one or a fill built from a
 * colour, and pass it to one private renderer that draws with SkiaSharp and re-encodes the result
 * as PNG.
 */
using System.Collections.Concurrent;
using Avalonia.Media.Imaging;
using Talneto.ControlX.Data.ProjectDto;
using SkiaSharp;

namespace Talneto.ControlX.UIClient.Utils;

public static class BitmapRasterCreator
{
    private static readonly ConcurrentDictionary<(int width, int height), SKBitmap> CachedGrids = new();

    public static int RasterElementSize { get; set; } = 10;

    private static readonly SKPaint StrokePaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.Stroke,
        Color = SKColors.Transparent
    };

    private static readonly SKPaint InRasterPaint = new()
    {
        IsAntialias = true,
        Style = SKPaintStyle.StrokeAndFill,
        Color = new SKColor(160, 160, 160)
    };

    public static Bitmap? GetBitmap(RasterDto raster)
    {
        return GetBitmap(raster, InRasterPaint);
    }

    public static Bitmap? GetBitmap(RasterDto raster, SKColor color)
    {
        // This paint is disposed when the method returns, after the synchronous render is done
        // with it.
        using var paint = new SKPaint
        {
            IsAntialias = true,
            Style = SKPaintStyle.Fill,
            Color = color
        };
        return GetBitmap(raster, paint);
    }

    public static Bitmap? GetBitmap(RasterDto raster, byte r, byte g, byte b)
    {
        return GetBitmap(raster, new SKColor(r, g, b));
    }

    private static Bitmap? GetBitmap(RasterDto raster, SKPaint paint)
    {
        if (raster?.Footprint == null) return null;

        var size = RasterElementSize;
        // Each cell takes RasterElementSize pixels plus a one-pixel gap, so at size 10 a raster
        // four cells wide becomes 44 pixels wide.
        var width = raster.Width * (size + 1);
        var height = raster.Height * (size + 1);

        using var surface = new SKBitmap(width, height);
        using (var canvas = new SKCanvas(surface))
        {
            canvas.Clear(SKColors.Transparent);
            foreach (var v in raster.Footprint)
            {
                // With v = 0x00030005, x is 5 and y is 3, so the square starts at pixel (55, 33).
                var x = v & 0xFFFF;
                var y = v >> 16;
                canvas.DrawRect(x * size + x, y * size + y, size, size, paint);
            }
        }

        using var stream = surface.Encode(SKEncodedImageFormat.Png, 100).AsStream();
        return new Bitmap(stream);
    }

    private static SKBitmap GetGrid(int width, int height)
    {
        // Two threads that miss at the same time may each build a grid, and the later write is the
        // one kept.
        if (CachedGrids.TryGetValue((width, height), out var grid))
            return grid;

        grid = CreateGrid(width, height);
        CachedGrids[(width, height)] = grid;

        return grid;
    }

    private static SKBitmap CreateGrid(int width, int height)
    {
        var surface = new SKBitmap(width, height);
        using var canvas = new SKCanvas(surface);

        canvas.Clear(SKColors.Transparent);

        for (var x = RasterElementSize; x < width; x += RasterElementSize)
            canvas.DrawLine(x, 0, x, height, StrokePaint);

        for (var y = RasterElementSize; y < height; y += RasterElementSize)
            canvas.DrawLine(0, y, width, y, StrokePaint);

        return surface;
    }
}
