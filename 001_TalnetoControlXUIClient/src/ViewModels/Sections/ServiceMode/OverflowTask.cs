/*
 * Drives a channel range of a shared output buffer with either a moving color gradient or a
 * full-range color flash, advancing one step per timer tick. The checked channel letters form
 * Footprint; any change to it or to the range drops the flash table at once, then after 350 ms of
 * quiet clears the universe and rebuilds a per-lamp gradient and a 256-step flash table with
 * SkiaSharp. Each tick moves a position, rewrites _outBuffer from those tables and pushes it with
 * ServiceModeUniverse.Update. RecalculateBitmap runs on the UI thread and turns buffer values back
 * into per-address brushes and a one-row preview bitmap.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Threading;
using DynamicData;
using ReactiveUI;
using ReactiveUI.SourceGenerators;
using SkiaSharp;

namespace Talneto.ControlX.UIClient.ViewModels.Sections.ServiceMode;

public partial class OverflowTask : TimerServiceTaskViewModel
{
	/// <summary>
	/// Number of rows in the flash table; CurrentFlashPosition cycles through 0..255, one row per
	/// tick.
	/// </summary>
	private const int FlashGradientHeight = 256;

	private readonly ServiceModeUniverse _serviceModeUniverse;
	/// <summary>
	/// Whole-universe output returned by GetBuffer; the effects only write the configured range,
	/// and CalculateGradient zeroes all of it.
	/// </summary>
	private readonly byte[] _outBuffer = new byte[512];

	/// <summary>
	/// One lamp-ordered gradient pattern of LampCount * Footprint.Length bytes, which gradient mode
	/// rotates by CurrentPosition.
	/// </summary>
	private byte[] _footprintBytes;
	/// <summary>
	/// Each entry holds Footprint.Length channel bytes for one flash step; an empty list means
	/// there is no usable gradient, and RecalculateBuffer then writes nothing.
	/// </summary>
	private List<byte[]> _flashColors = [];

	private SourceCache<FootprintItem, char> _footprintCache;

	[Reactive] private ReadOnlyObservableCollection<FootprintItem> _footprintItems;

	[Reactive] private int _currentPosition;

	[Reactive] private WriteableBitmap _bitmap;

	[Reactive] private int _currentFlashPosition;

	/// <summary>
	/// Converts the 1-based RangeStart into a 0-based buffer index, for example RangeStart 1 gives
	/// index 0.
	/// </summary>
	private int OffsetRange => RangeStart - 1;

	[Reactive] private string _footprint = "rgb";
	[Reactive] private int _lampCount = 1;
	[Reactive] private bool _isGradientMode = true;

	protected override string _headerKey => "OverflowTask";

	public override IBrush Brush => Brushes.Lime;

	public OverflowTask(ServiceModeUniverse serviceModeUniverse)
		: base(serviceModeUniverse)
	{
		_serviceModeUniverse = serviceModeUniverse;

		_footprintCache = new SourceCache<FootprintItem, char>(x => x.Key);
		// R, G and B start checked, which matches the initial Footprint "rgb".
		_footprintCache.AddOrUpdate(
		[
			new FootprintItem { Key = 'r', Name = "R", IsChecked = true },
			new FootprintItem { Key = 'g', Name = "G", IsChecked = true },
			new FootprintItem { Key = 'b', Name = "B", IsChecked = true },
			new FootprintItem { Key = 'a', Name = "A" },
			new FootprintItem { Key = 'w', Name = "W1" },
			new FootprintItem { Key = 'y', Name = "W2" },
			new FootprintItem { Key = 'c', Name = "C" },
			new FootprintItem { Key = 'x', Name = "X" }
		]);

		// Checkbox changes are batched for 300 ms and applied on the UI thread; Footprint becomes
		// the joined keys of the checked items, so checking only R and B gives "rb".
		_footprintCache.Connect()
			.AutoRefresh(x => x.IsChecked)
			.Batch(TimeSpan.FromMilliseconds(300))
			.ObserveOn(new AvaloniaSynchronizationContext())
			.Bind(out _footprintItems)
			.DisposeMany()
			.Do(_ =>
			{
				Footprint = string.Concat(_footprintItems
					.Where(x => x.IsChecked)
					.Select(x => x.Key));
			})
			.Subscribe();

		// Throttled so that quick edits to footprint or range trigger a single clear and rebuild;
		// the position is reset because the old offset may not fit the new buffer. The old
		// gradient is dropped at once, so no tick renders it into the changed footprint or range.
		this.WhenAnyValue(
				viewModel => viewModel.Footprint,
				viewModel => viewModel.RangeStart,
				viewModel => viewModel.RangeLenght)
			.Do(_ => _flashColors = [])
			.Throttle(TimeSpan.FromMilliseconds(350))
			.ObserveOn(new AvaloniaSynchronizationContext())
			.Do(_ =>
			{
				_serviceModeUniverse.Clear();
				CurrentPosition = 0;
				CalculateGradient();
				RecalculateBuffer();
				_serviceModeUniverse.Update();
			}).Subscribe();

		// WhenAnyValue also emits the current value on subscribe, so OnRestart already runs once
		// during construction.
		this.WhenAnyValue(
				viewModel => viewModel.IsGradientMode)
			.Do(_ =>
			{
				OnRestart();
			}).Subscribe();
	}

	protected override void OnTimerHandler()
	{
		if (IsGradientMode)
		{
			// Moves the gradient by one lamp, which is Footprint.Length channels.
			CurrentPosition += _footprint.Length;
			// Wrapping only above the length is enough, because a rotation equal to the length
			// gives the same output as a rotation of 0.
			if (CurrentPosition > _footprintBytes?.Length)
			{
				CurrentPosition = 0;
			}
		}
		else
		{
			CurrentFlashPosition++;
			if (CurrentFlashPosition >= FlashGradientHeight)
			{
				CurrentFlashPosition = 0;
			}
		}

		RecalculateBuffer();
		_serviceModeUniverse.Update();
	}

	private void RecalculateBuffer()
	{
		// This also covers the window between a footprint or range change and the throttled
		// rebuild, when the old tables no longer fit.
		if (_flashColors.Count == 0)
		{
			return;
		}

		if (!IsGradientMode)
		{
			var flashColor = _flashColors[CurrentFlashPosition];
			// Writes the same color into each whole lamp of the range; for a range of 10 and
			// "rgb", i takes 0, 3 and 6, and the last channel is left untouched.
			for (var i = 0; i < RangeLenght - (Footprint.Length - 1); i += Footprint.Length)
			{
				for (var j = 0; j < flashColor.Length; j++)
				{
					_outBuffer[RangeStart - 1 + i + j] = flashColor[j];
				}
			}
		}
		else
		{
			// Rotates the pattern right by CurrentPosition bytes. With "rgb", 4 lamps and position
			// 3, bytes 9..11 (the last lamp) go first, followed by bytes 0..8.
			var precalstart = _lampCount * Footprint.Length;
			var initialBufferSpan = _footprintBytes.AsSpan();
			var span = _outBuffer.AsSpan(OffsetRange, initialBufferSpan.Length);
			var firstHalf = initialBufferSpan.Slice(precalstart - CurrentPosition, precalstart - (precalstart - CurrentPosition));
			var secondHalf = initialBufferSpan.Slice(0, precalstart - CurrentPosition);
			var resultBuffer = new byte[firstHalf.Length + secondHalf.Length];
			var position = 0;
			firstHalf.CopyTo(resultBuffer.AsSpan().Slice(position, firstHalf.Length));
			position += firstHalf.Length;
			secondHalf.CopyTo(resultBuffer.AsSpan().Slice(position, secondHalf.Length));
			position += secondHalf.Length;
			var move = resultBuffer.AsSpan();
			move.CopyTo(span);
		}
	}

	public override void Stop()
	{
		OnPlayerStop();
		base.Stop();
	}

	[ReactiveCommand]
	private void OnRestart()
	{
		CurrentPosition = 0;
		CurrentFlashPosition = 0;
		RecalculateBuffer();

		Dispatcher.UIThread.Post(() => { RecalculateData(_outBuffer); });

		_serviceModeUniverse.Update();
	}

	public override byte[] GetBuffer()
	{
		return _outBuffer;
	}

	public override void SetBuffer(byte[] buffer)
	{
		base.SetBuffer(buffer);

		Dispatcher.UIThread.Post(() => { RecalculateData(buffer); });
	}

	private void CalculateGradient()
	{
		// Cleared first, so a footprint or range that makes no gradient leaves nothing lit.
		_outBuffer.AsSpan().Clear();
		if (Footprint.Length == 0)
		{
			return;
		}

		// A range of 10 with "rgb" gives 3 lamps; any leftover channels get no lamp.
		LampCount = RangeLenght / Footprint.Length;
		if (LampCount < 2)
		{
			return;
		}

		// The view takes the new bitmap before the old one is disposed.
		var previousBitmap = _bitmap;
		// Rgb24 uses three bytes per pixel, matching PixelStep in RecalculateBitmap.
		Bitmap = new WriteableBitmap(new PixelSize(_lampCount, 1), new Vector(96, 96), PixelFormats.Rgb24);
		previousBitmap?.Dispose();

		foreach (ServiceModeAddressViewModel address in Buffer)
		{
			address.Brush = null;
		}

		using (var paint = new SKPaint())
		using (var bitmap = new SKBitmap(_lampCount, 1, SKColorType.Rgb888x, SKAlphaType.Opaque))
		{
			var gradientsColors = new List<SKColor>();
			foreach (var c in Footprint)
			{
				var color = c switch
				{
					'r' => SKColors.Red,
					'g' => SKColors.Lime,
					'b' => SKColors.Blue,
					_ => SKColors.Transparent
				};
				if (color != SKColors.Transparent)
				{
					gradientsColors.Add(color);
				}
			}

			float[] gradientStops;

			switch (gradientsColors.Count)
			{
				// With two colors, the last one is also put first, so "rg" becomes Lime, Red, Lime
				// and the rotated gradient wraps without a seam.
				case 2:
					var lastColor = gradientsColors.Last();
					gradientsColors = [lastColor, .. gradientsColors];
					gradientStops = [0.0f, 0.5f, 1.0f];
					break;

				case 1:
					// With a single color channel, that channel fades from 0 up to 255 and back to
					// 0 across the lamps.
					gradientsColors = [SKColors.Black, SKColors.White, SKColors.Black];
					gradientStops = [0.0f, 0.5f, 1.0f];
					break;

				case 3:
					gradientsColors = [SKColors.Blue, SKColors.Red, SKColors.Lime, SKColors.Blue];
					gradientStops = [0.0f, 0.25f, 0.75f, 1.0f];
					break;

				// This is reached when the footprint has no r, g or b letter; the flash table then
				// stays empty.
				default:
					return;
			}

			using (var canvas = new SKCanvas(bitmap))
			{
				paint.Shader = SKShader.CreateLinearGradient(
					new SKPoint(0, 1),
					new SKPoint(_lampCount, 1),
					gradientsColors.ToArray(),
					gradientStops,
					SKShaderTileMode.Clamp);
				canvas.DrawRect(0, 0, _lampCount, 1, paint);
			}

			var pixelsSpan = bitmap.GetPixelSpan();
			var bytes = new byte[_lampCount * Footprint.Length];
			var outPosition = 0;
			for (var i = 0; i < _lampCount; i++)
			{
				foreach (var c in Footprint)
				{
					// Channels other than r, g and b are given 0.
					bytes[outPosition] = c switch
					{
						'r' => pixelsSpan[(i * 4) + 0],
						'g' => pixelsSpan[(i * 4) + 1],
						'b' => pixelsSpan[(i * 4) + 2],
						_ => (byte)0
					};
					outPosition++;
				}
			}

			_footprintBytes = bytes;
			// The rewritten color list and stops are passed on, so the flash steps through the
			// same color sequence over time.
			CalculateFlashGradient(gradientsColors.ToArray(), gradientStops);
		}
	}

	private void CalculateFlashGradient(SKColor[] gradientsColors, float[] gradientStops)
	{
		using var paint = new SKPaint();
		// This bitmap has one column and 256 rows; row j becomes flash step j.
		using var bitmap = new SKBitmap(1, FlashGradientHeight, SKColorType.Rgb888x, SKAlphaType.Opaque);
		using (var canvas = new SKCanvas(bitmap))
		{
			paint.Shader = SKShader.CreateLinearGradient(
				new SKPoint(0, 1),
				new SKPoint(0, FlashGradientHeight),
				gradientsColors,
				gradientStops,
				SKShaderTileMode.Clamp);
			canvas.DrawRect(0, 0, 1, FlashGradientHeight, paint);
		}

		var pixelsSpan = bitmap.GetPixelSpan();
		List<byte[]> flashColors = [];
		for (var j = 0; j < FlashGradientHeight; j++)
		{
			var colors = new byte[Footprint.Length];
			for (var i = 0; i < Footprint.Length; i++)
			{
				colors[i] = Footprint[i] switch
				{
					'r' => pixelsSpan[(j * 4) + 0],
					'g' => pixelsSpan[(j * 4) + 1],
					'b' => pixelsSpan[(j * 4) + 2],
					_ => (byte)0
				};
			}

			flashColors.Add(colors);
		}

		_flashColors = flashColors;
	}

	private void RecalculateData(byte[] buffer)
	{
		RecalculateBitmap(buffer);
	}

	private void RecalculateBitmap(byte[] buffer)
	{
		const int PixelStep = 3;
		if (Footprint.Length == 0)
		{
			return;
		}

		// Three bytes per lamp, in Rgb24 order.
		var bitmapBytes = new byte[_lampCount * PixelStep];

		// Only the lamps of Footprint that fit in the range: until the throttled recalculation,
		// _lampCount may still count the lamps of another footprint or range.
		for (var i = 0; i < Math.Min(_lampCount, RangeLenght / Footprint.Length); i++)
		{
			var r = 0;
			var g = 0;
			var b = 0;
			for (var j = 0; j < Footprint.Length; j++)
			{
				// For example, with "rgb" and RangeStart 1, lamp 1 reads buffer indexes 3, 4 and
				// 5.
				var position = (i * Footprint.Length) + j + OffsetRange;
				switch (Footprint[j])
				{
					case 'r':
						r = buffer[position];
						bitmapBytes[i * PixelStep] = (byte)r;
						break;
					case 'g':
						g = buffer[position];
						bitmapBytes[(i * PixelStep) + 1] = (byte)g;
						break;
					case 'b':
						b = buffer[position];
						bitmapBytes[(i * PixelStep) + 2] = (byte)b;
						break;
				}
			}

			// All addresses of a lamp share one brush built from that lamp's color; a color
			// missing from the footprint counts as 0.
			var brush = new SolidColorBrush(Color.FromRgb((byte)r, (byte)g, (byte)b));
			for (var j = 0; j < Footprint.Length; j++)
			{
				var position = (i * Footprint.Length) + j + OffsetRange;
				Buffer[position].Brush = brush;
			}
		}

		// Stays null until CalculateGradient first gets at least two lamps.
		if (_bitmap is null)
		{
			return;
		}

		using (var locked = _bitmap.Lock())
		{
			Marshal.Copy(bitmapBytes, 0, locked.Address, bitmapBytes.Length);
			// The bitmap instance stays the same, so the change is raised by hand for the view to
			// redraw it.
			this.RaisePropertyChanged(nameof(Bitmap));
		}
	}
}

public partial class FootprintItem : ViewModelBase
{
	/// <summary>
	/// The channel letter; it is the cache key and is what gets joined into Footprint.
	/// </summary>
	[Reactive] private char _key;
	[Reactive] private bool _isChecked;
	[Reactive] private string _name;
}
