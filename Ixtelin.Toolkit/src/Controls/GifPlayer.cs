namespace Ixtelin.Toolkit.Controls {
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

/// <summary>
/// Plays an animated GIF into one WriteableBitmap. Play decodes and composes every frame at once
/// (so the stream may be closed right after), returns the bitmap, and then swaps its pixels on a
/// dispatcher timer, looping for ever. Frames are placed at their offsets and disposed as the
/// file says (keep, clear to transparent, or restore the previous picture).
/// </summary>
internal class GifPlayer : IDisposable {
  private readonly List<byte[]> _frames = new List<byte[]>();
  private readonly List<TimeSpan> _delays = new List<TimeSpan>();
  private WriteableBitmap _bitmap;
  private DispatcherTimer _timer;
  private int _index;
  private int _stride;
  private bool _disposed;

  public ImageSource Play(Stream stream, bool isLoaded) {
    if (stream == null)
      throw new ArgumentNullException("stream");

    var decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
    if (decoder.Frames.Count == 0)
      throw new Exception("Zero frame");

    // The logical screen size is the file's own metadata, which a decoder may refuse to give.
    BitmapMetadata screen = null;
    try {
      screen = decoder.Metadata;
    }
    catch (NotSupportedException) {
    }
    var first = decoder.Frames[0];
    int width = GetInt(screen, "/logscrdesc/Width", first.PixelWidth);
    int height = GetInt(screen, "/logscrdesc/Height", first.PixelHeight);
    _stride = width * 4;

    var canvas = new byte[_stride * height];
    foreach (var frame in decoder.Frames) {
      var metadata = frame.Metadata as BitmapMetadata;
      int left = GetInt(metadata, "/imgdesc/Left", 0);
      int top = GetInt(metadata, "/imgdesc/Top", 0);
      int disposal = GetInt(metadata, "/grctlext/Disposal", 0);
      int delay = GetInt(metadata, "/grctlext/Delay", 10);

      var previous = (byte[])canvas.Clone();
      DrawFrame(canvas, width, height, frame, left, top);
      _frames.Add((byte[])canvas.Clone());
      // Delays are in hundredths of a second; 0 and 1 are shown at 0.1 s, as browsers do.
      _delays.Add(TimeSpan.FromMilliseconds(delay < 2 ? 100 : delay * 10));

      if (disposal == 2)
	ClearRect(canvas, width, height, left, top, frame.PixelWidth, frame.PixelHeight);
      else if (disposal == 3)
	canvas = previous;
    }

    _bitmap = new WriteableBitmap(width, height, 96, 96, PixelFormats.Pbgra32, null);
    ShowFrame(0);

    if (_frames.Count > 1) {
      _timer = new DispatcherTimer();
      _timer.Tick += Timer_Tick;
      if (isLoaded)
	Resume();
    }
    return _bitmap;
  }

  /// <summary>
  /// Starts or continues the animation; nothing to do for a single frame or after Dispose.
  /// </summary>
  public void Resume() {
    if (_timer == null || _disposed || _timer.IsEnabled)
      return;

    _timer.Interval = _delays[_index];
    _timer.Start();
  }

  public void Dispose() {
    _disposed = true;
    if (_timer != null) {
      _timer.Stop();
      _timer.Tick -= Timer_Tick;
      _timer = null;
    }
  }

  private void Timer_Tick(object sender, EventArgs e) {
    if (_timer == null)
      return;
    ShowFrame((_index + 1) % _frames.Count);
    _timer.Interval = _delays[_index];
  }

  private void ShowFrame(int index) {
    _index = index;
    _bitmap.WritePixels(new Int32Rect(0, 0, _bitmap.PixelWidth, _bitmap.PixelHeight), _frames[index], _stride, 0);
  }

  /// <summary>
  /// GIF transparency is all or nothing, so a frame's visible pixels simply replace the canvas.
  /// </summary>
  private static void DrawFrame(byte[] canvas, int width, int height, BitmapSource frame, int left, int top) {
    var converted = new FormatConvertedBitmap(frame, PixelFormats.Pbgra32, null, 0);
    int frameWidth = converted.PixelWidth;
    int frameHeight = converted.PixelHeight;
    var pixels = new byte[frameWidth * frameHeight * 4];
    converted.CopyPixels(pixels, frameWidth * 4, 0);

    for (int y = 0; y < frameHeight && top + y < height; y++) {
      for (int x = 0; x < frameWidth && left + x < width; x++) {
	int source = (y * frameWidth + x) * 4;
	if (pixels[source + 3] == 0)
	  continue;
	Buffer.BlockCopy(pixels, source, canvas, ((top + y) * width + left + x) * 4, 4);
      }
    }
  }

  private static void ClearRect(byte[] canvas, int width, int height, int left, int top, int rectWidth, int rectHeight) {
    for (int y = top; y < top + rectHeight && y < height; y++) {
      int start = (y * width + left) * 4;
      int count = Math.Min(rectWidth, width - left) * 4;
      if (count > 0)
	Array.Clear(canvas, start, count);
    }
  }

  private static int GetInt(BitmapMetadata metadata, string query, int defaultValue) {
    try {
      var value = metadata == null ? null : metadata.GetQuery(query);
      return value == null ? defaultValue : Convert.ToInt32(value);
    }
    catch {
      return defaultValue;
    }
  }
}
}
