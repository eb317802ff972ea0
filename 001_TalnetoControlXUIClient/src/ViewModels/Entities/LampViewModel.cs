/*
 * Holds one lamp's settings for the UI and turns a raw byte buffer into one color per pixel. The
 * constructor copies the DTO fields and fills LampColors with one empty string per pixel.
 * GetColors reads this lamp's bytes starting at Address, with PixelColors giving the channel order
 * within each pixel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Media;
using Talneto.ControlX.Data.ProjectDto;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Talneto.ControlX.UIClient.ViewModels.Entities;

public partial class LampViewModel : ViewModelBase
{
    [Reactive] private int _id;
    [Reactive] private int _pixelsCount;
    [Reactive] private bool _isReverse;
    [Reactive] private int _universeId;
    [Reactive] private int _address;

    /// <summary>
    /// Bytes the lamp takes up, e.g. 3 channels × 4 pixels = 12.
    /// </summary>
    private int Lenght => PixelColors.Count * PixelsCount;

    [Reactive] private List<ControlXColorCodes> _pixelColors = new List<ControlXColorCodes>();
    [Reactive] private ObservableCollection<string> _lampColors = new ObservableCollection<string>();

    public LampViewModel(LampDto lampDto)
    {
        Id = lampDto.Id;
        PixelsCount = lampDto.PixelsCount;
        IsReverse = lampDto.IsReverse;
        UniverseId = lampDto.UniverseId;
        Address = lampDto.Address;

        PixelColors = lampDto.PixelColors.ToList();
        LampColors = new ObservableCollection<string>(Enumerable.Repeat(String.Empty, PixelsCount));
    }


    public Color[] GetColors(Span<byte> data)
    {
        var colors = new Color[PixelsCount];

        // Throws if Address plus Lenght runs past the end of data.
        var s = data.Slice(Address, Lenght);

        // A one-pixel, one-channel lamp whose code is 5 or above becomes gray, its single byte
        // copied to R, G and B.
        if (PixelColors.Count == 1 && PixelsCount == 1 && ((int)PixelColors[0]) >= 5)
        { 
            return [Color.FromRgb(s[0], s[0], s[0])];
        }

        for (int i = 0; i < PixelsCount; i++)
        {
            byte r = 0, g = 0, b = 0;
            // Pixel i starts at i × channel count, e.g. pixel 2 of a three-channel lamp starts at
            // byte 6.
            var so = s.Slice(i * PixelColors.Count, PixelColors.Count);
            try
            {
                for (int e = 0; e < PixelColors.Count; e++)
                {
                    // Other codes are skipped, and channels not listed stay 0.
                    switch (PixelColors[e])
                    {
                        case ControlXColorCodes.Red:
                            r = so[e];
                            break;
                        case ControlXColorCodes.Green:
                            g = so[e];
                            break;
                        case ControlXColorCodes.Blue:
                            b = so[e];
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // The exception is logged, then still reaches the caller.
                throw;
            }
            colors[i] = Color.FromRgb(r, g, b);
        }
        
        return colors;
    }
}
