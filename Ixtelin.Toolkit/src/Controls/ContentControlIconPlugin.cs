namespace Ixtelin.Toolkit.Controls {
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

internal class ContentControlIconPlugin : IIconPlugin {
  /// <summary>
  /// Coalesces Invalid calls into a single queued Update, like the image plugin.
  /// </summary>
  private bool _needUpdate;

  private ContentControl _contentControl; 
  
  /// <summary>
  /// Starts at 0, the ID property's default, so an element left at ID 0 never loads an icon on its
  /// own.
  /// </summary>
  private int _cachedID;
  private Color? _cachedStrokeColor = null;
  private Color? _cachedFillColor = null;
  private ImageSource _cachedIcon;

  public ContentControlIconPlugin(ContentControl contentControl) {
    if (contentControl == null)
      throw new ArgumentNullException("contentControl");

    _contentControl = contentControl;
  }

  public void Invalid() {
    if (!_contentControl.Dispatcher.CheckAccess()) {
      throw new Exception("Must be call on UI thread.");
    }

    if (_needUpdate) {
      return;
    }
    _needUpdate = true;

    _contentControl.Dispatcher.BeginInvoke((Action)Update);
  }

  public void Update() {
    _needUpdate = false;
    var contentControl = _contentControl;

    var iconID = Icon.GetID(contentControl);
    var stroke = Icon.GetStroke(contentControl) as SolidColorBrush;
    var fill = Icon.GetFill(contentControl) as SolidColorBrush;

    Color? strokeColor = null;
    Color? fillColor = null;

    if (stroke != null)
      strokeColor = stroke.Color;

    if (fill != null)
      fillColor = fill.Color;

    ImageSource icon;
    // A new ID resets the cached colours so the fresh icon is always recoloured when any colour is
    // set.
    if (iconID != _cachedID) {
      _cachedID = iconID;
      _cachedStrokeColor = null;
      _cachedFillColor = null;
      icon = _cachedIcon = Icon.GetIcon(iconID);
    }
    else {
      // With an unchanged ID the current content is kept while the colours stay the same.
      icon = contentControl.Content as ImageSource;
    }

    // Non-solid brushes count as no colour, and ModifyColor is then given null for that part.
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

    // Content is only reassigned when the source object changes, which avoids a needless layout
    // pass when nothing changed.
    if (icon != (contentControl.Content as ImageSource)) {
      contentControl.Content = icon;
    }
  }
}
}
