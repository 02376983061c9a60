namespace Ixtelin.Toolkit.Controls {
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

/// <summary>
/// The Image twin of ContentControlIconPlugin: the icon goes to Source, and the Stretch
/// attached property is applied to the image on each update.
/// </summary>
internal class ImageIconPlugin : IIconPlugin {
  private bool _needUpdate;

  private Image _image;

  private int _cachedID;
  private Color? _cachedStrokeColor = null;
  private Color? _cachedFillColor = null;
  private ImageSource _cachedIcon;

  public ImageIconPlugin(Image image) {
    if (image == null)
      throw new ArgumentNullException("image");

    _image = image;
  }

  public void Invalid() {
    if (!_image.Dispatcher.CheckAccess()) {
      throw new Exception("Must be call on UI thread.");
    }

    if (_needUpdate) {
      return;
    }
    _needUpdate = true;

    _image.Dispatcher.BeginInvoke((Action)Update);
  }

  public void Update() {
    _needUpdate = false;
    var image = _image;

    var iconID = Icon.GetID(image);
    var stroke = Icon.GetStroke(image) as SolidColorBrush;
    var fill = Icon.GetFill(image) as SolidColorBrush;

    Color? strokeColor = null;
    Color? fillColor = null;

    if (stroke != null)
      strokeColor = stroke.Color;

    if (fill != null)
      fillColor = fill.Color;

    ImageSource icon;
    if (iconID != _cachedID) {
      _cachedID = iconID;
      _cachedStrokeColor = null;
      _cachedFillColor = null;
      icon = _cachedIcon = Icon.GetIcon(iconID);
    }
    else {
      icon = image.Source;
    }

    if (strokeColor != _cachedStrokeColor || fillColor != _cachedFillColor) {
      _cachedStrokeColor = strokeColor;
      _cachedFillColor = fillColor;

      // Each tint starts from a writable copy of the original icon (decoded frames are frozen), so
      // a changed or cleared colour never builds on an earlier tint.
      icon = _cachedIcon ?? icon;
      if (icon is BitmapSource) {
	icon = new WriteableBitmap((BitmapSource)icon);
      }

      if (icon is WriteableBitmap) {
	(icon as WriteableBitmap).ModifyColor(strokeColor, fillColor);
      }
    }

    image.Stretch = Icon.GetStretch(image);
    if (icon != image.Source) {
      image.Source = icon;
    }
  }
}
}
