namespace Ixtelin.Toolkit.Controls {
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

public static class WriteableBitmapExtensions {
  /// <summary>
  /// Recolours an icon in place. Icons are drawn dark lines on light areas: a visible pixel darker
  /// than mid-grey takes the stroke colour, any other visible pixel the fill colour. Each pixel
  /// keeps its own alpha (times the colour's alpha), so anti-aliased edges stay smooth. A null
  /// colour leaves its pixels as they are. Only 32-bit BGR formats are edited; other formats are
  /// left unchanged.
  /// </summary>
  public static void ModifyColor(this WriteableBitmap bitmap, Color? stroke, Color? fill) {
    if (bitmap == null)
      throw new ArgumentNullException("bitmap");

    if (stroke == null && fill == null)
      return;

    var format = bitmap.Format;
    bool premultiplied = format == PixelFormats.Pbgra32;
    bool opaque = format == PixelFormats.Bgr32;
    if (!premultiplied && !opaque && format != PixelFormats.Bgra32)
      return;

    int width = bitmap.PixelWidth;
    int height = bitmap.PixelHeight;
    int stride = width * 4;
    var pixels = new byte[stride * height];
    bitmap.CopyPixels(pixels, stride, 0);

    for (int i = 0; i < pixels.Length; i += 4) {
      int alpha = opaque ? 255 : pixels[i + 3];
      if (alpha == 0)
	continue;

      double b = pixels[i], g = pixels[i + 1], r = pixels[i + 2];
      if (premultiplied) {
	b = b * 255 / alpha;
	g = g * 255 / alpha;
	r = r * 255 / alpha;
      }

      var luminance = (0.299 * r + 0.587 * g + 0.114 * b) / 255.0;
      var color = luminance < 0.5 ? stroke : fill;
      if (color == null)
	continue;

      var c = color.Value;
      int newAlpha = opaque ? 255 : alpha * c.A / 255;
      int scale = premultiplied ? newAlpha : 255;
      pixels[i] = (byte)(c.B * scale / 255);
      pixels[i + 1] = (byte)(c.G * scale / 255);
      pixels[i + 2] = (byte)(c.R * scale / 255);
      if (!opaque)
	pixels[i + 3] = (byte)newAlpha;
    }

    bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, stride, 0);
  }
}
}
