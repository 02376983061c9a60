/*
 * Stores icon settings as attached properties on any element and drives per-element plugins that
 * render them. Setting ID on an Image or ContentControl creates the matching plugin, kept in an
 * internal attached property, and then invalidates it. Fill and Stroke changes only invalidate a
 * plugin that already exists. Plugins fetch pixels through GetIcon, which asks the registered
 * providers in registration order, then loads a PNG embedded in this assembly, then falls back to
 * a drawn placeholder.
 */
namespace Ixtelin.Toolkit.Controls {
using System;
using System.Windows;
using System.Windows.Media;
using System.IO;
using Ixtelin.Toolkit.Common;
using Ixtelin.Toolkit.Development;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Windows.Controls;

public static class Icon {
  public static readonly DependencyProperty IDProperty;
  public static readonly DependencyProperty FillProperty;
  public static readonly DependencyProperty StrokeProperty;
  public static readonly DependencyProperty StretchProperty;

  internal static readonly DependencyProperty ImageIconPluginProperty;
  internal static readonly DependencyProperty ContentControlIconPluginProperty;

  static Icon() {
    // ID defaults to 0, so assigning 0 to an element that never had another ID raises no change
    // callback and creates no plugin.
    IDProperty = DependencyProperty.RegisterAttached("ID", typeof(int), typeof(Icon), new PropertyMetadata(0, IDChanged));
    FillProperty = DependencyProperty.RegisterAttached("Fill", typeof(Brush), typeof(Icon), new PropertyMetadata(null, FillChanged));
    StrokeProperty = DependencyProperty.RegisterAttached("Stroke", typeof(Brush), typeof(Icon), new PropertyMetadata(null, StrokeChanged));
    StretchProperty = DependencyProperty.RegisterAttached("Stretch", typeof(Stretch), typeof(Icon), new PropertyMetadata(Stretch.None, StretchChanged));

    ImageIconPluginProperty = DependencyProperty.RegisterAttached("ImageIconPlugin", typeof(ImageIconPlugin), typeof(Icon), new PropertyMetadata(null, ImageIconPluginChanged));
    ContentControlIconPluginProperty = DependencyProperty.RegisterAttached("ContentControlIconPlugin", typeof(ContentControlIconPlugin), typeof(Icon), new PropertyMetadata(null, ContentControlIconPluginChanged));
  }

  public static int GetID(DependencyObject obj) {
    return (int)obj.GetValue(IDProperty);
  }
  public static void SetID(DependencyObject obj, int value) {
    obj.SetValue(IDProperty, value);
  }
  /// <summary>
  /// ID is the only property whose change creates a plugin, so Fill or Stroke set before any ID
  /// does nothing until an ID arrives; the plugin is created before Invalid so that call finds it.
  /// </summary>
  private static void IDChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    CreatePlugin(obj);
    Invalid(obj);
  }

  public static Brush GetFill(DependencyObject obj) {
    return obj.GetValue(FillProperty) as Brush;
  }
  public static void SetFill(DependencyObject obj, Brush value) {
    obj.SetValue(FillProperty, value);
  }
  private static void FillChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    Invalid(obj);
  }

  public static Brush GetStroke(DependencyObject obj) {
    return obj.GetValue(StrokeProperty) as Brush;
  }
  public static void SetStroke(DependencyObject obj, Brush value) {
    obj.SetValue(StrokeProperty, value);
  }
  private static void StrokeChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    Invalid(obj);
  }

  public static Stretch GetStretch(DependencyObject obj) {
    return (Stretch)obj.GetValue(StretchProperty);
  }
  public static void SetStretch(DependencyObject obj, Stretch value) {
    obj.SetValue(StretchProperty, value);
  }
  private static void StretchChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
  }

  /// <summary>
  /// Lazily attaches one plugin per Image; later calls return the stored instance, so repeated ID
  /// changes reuse it.
  /// </summary>
  internal static ImageIconPlugin GetOrCreateImageIconPlugin(Image obj) {
    var plugin = GetImageIconPlugin(obj);
    if (plugin == null) {
      plugin = new ImageIconPlugin(obj);
      SetImageIconPlugin(obj, plugin);
    }
    return plugin;
  }

  internal static ImageIconPlugin GetImageIconPlugin(Image obj) {
    return obj.GetValue(ImageIconPluginProperty) as ImageIconPlugin;
  }
  internal static void SetImageIconPlugin(Image obj, ImageIconPlugin value) {
    obj.SetValue(ImageIconPluginProperty, value);
  }
  private static void ImageIconPluginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
  }

  internal static ContentControlIconPlugin GetOrCreateContentControlIconPlugin(ContentControl obj) {
    var plugin = GetContentControlIconPlugin(obj);
    if (plugin == null) {
      plugin = new ContentControlIconPlugin(obj);
      SetContentControlIconPlugin(obj, plugin);
    }
    return plugin;
  }

  internal static ContentControlIconPlugin GetContentControlIconPlugin(ContentControl obj) {
    return obj.GetValue(ContentControlIconPluginProperty) as ContentControlIconPlugin;
  }
  internal static void SetContentControlIconPlugin(ContentControl obj, ContentControlIconPlugin value) {
    obj.SetValue(ContentControlIconPluginProperty, value);
  }
  private static void ContentControlIconPluginChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
  }

  #region IIconProvider
  /// <summary>
  /// Shared by all elements; registration order decides which provider wins when several support
  /// the same ID.
  /// </summary>
  private static List<IIconProvider> _iconProviders = new List<IIconProvider>();

  public static void RegisterIconProvider(IIconProvider iconProvider) {
    // Duplicates are ignored, so a provider registered twice is still removed by a single
    // Unregister call.
    if (_iconProviders.Contains(iconProvider))
      return;

    _iconProviders.Add(iconProvider);
  }

  public static void UnregisterIconProvider(IIconProvider iconProvider) {
    _iconProviders.Remove(iconProvider);
  }

  public static ImageSource GetIcon(int iconID) {
    if (_iconProviders.Count > 0) {
      // The first provider whose IsSupportID returns true answers, even if its GetIcon returns
      // null; later providers are not consulted.
      foreach (var provider in _iconProviders) {
	if (provider.IsSupportID(iconID)) {
	  return provider.GetIcon(iconID);
	}
      }
    }

    //如果没找到相应的IID
    return GetIconDefault(iconID);
  }
  #endregion

  //user api

  internal static void CreatePlugin(DependencyObject obj) {
    // Elements that are neither Image nor ContentControl get no plugin, so Invalid and Update find
    // nothing to act on for them.
    if (obj is Image) {
      GetOrCreateImageIconPlugin(obj as Image);
    }
    else if (obj is ContentControl) {
      GetOrCreateContentControlIconPlugin(obj as ContentControl);
    }
  }

  /// <summary>
  /// Schedules a coalesced refresh through the element's plugin; unlike CreatePlugin it never
  /// creates one, so it does nothing on an element that has no plugin yet.
  /// </summary>
  public static void Invalid(DependencyObject obj) {
    IIconPlugin plugin = null;
    if (obj is Image) {
      plugin = GetImageIconPlugin(obj as Image);
    }
    else if (obj is ContentControl) {
      plugin = GetContentControlIconPlugin(obj as ContentControl);
    }

    if (plugin != null) {
      plugin.Invalid();
    }
  }

  /// <summary>
  /// Runs the plugin's refresh synchronously, for callers that need the new content now rather than
  /// after the dispatcher callback.
  /// </summary>
  public static void Update(DependencyObject obj) {
    IIconPlugin plugin = null;
    if (obj is Image) {
      plugin = GetImageIconPlugin(obj as Image);
    }
    else if (obj is ContentControl) {
      plugin = GetContentControlIconPlugin(obj as ContentControl);
    }

    if (plugin != null) {
      plugin.Update();
    }
  }

  private static ImageSource GetIconDefault(int iconID) {
    ImageSource iconSource = null;

    // The ID is zero-padded to eight digits under Controls/Icon/Images in this assembly, so ID 42
    // maps to 00000042.png.
    var iconUri = string.Format("pack://application:,,,/{0};component/Controls/Icon/Images/{1:00000000}.png", System.Reflection.Assembly.GetExecutingAssembly().GetName().Name, iconID);
    try {
      // Any exception here, including a missing resource, goes to the catch below; throwing on
      // zero frames reuses that same fallback.
      var decoder = BitmapDecoder.Create(new Uri(iconUri, UriKind.Absolute), BitmapCreateOptions.None, BitmapCacheOption.None);
      if (decoder.Frames.Count == 0) {
	throw new Exception("Frame is zero");
      }
      iconSource = decoder.Frames[0];
    }
    catch {
      // The failure is not reported: the caller receives a 32 by 32 orange-red placeholder
      // labelled Null.
      return CreateDefaultImage(32, 32, Brushes.OrangeRed, "Null");
    }

    return iconSource;
  }

  private static ImageSource CreateDefaultImage(double width, double height, Brush background, string message) {
    // Non-finite or non-positive sizes fall back to 100 by 50.
    if (double.IsNaN(width) || double.IsInfinity(width) || width <= 0 || double.IsNaN(height) || double.IsInfinity(height) || height <= 0) {
      width = 100;
      height = 50;
    }

    var fontSize = 10.0;

    var drawingImage = new DrawingImage();
    var drawingGroup = new DrawingGroup();
    drawingImage.Drawing = drawingGroup;

    var bgDrawing = new GeometryDrawing(background, null, new RectangleGeometry(new Rect(0, 0, width, height)));
    drawingGroup.Children.Add(bgDrawing);

    if (!string.IsNullOrEmpty(message)) {
      var typeface = new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
      GlyphTypeface glyphTypeface;
      if (!typeface.TryGetGlyphTypeface(out glyphTypeface)) {
	// Returns null rather than a background-only image when Arial yields no glyph typeface.
	return null;
      }

      // Builds one glyph run by hand: each character maps to a glyph index, and AdvanceWidths are
      // fractions of an em, so a glyph 0.5 em wide advances 5 units at the 10-unit font size.
      var glyphs = new ushort[message.Length];
      var advanceWidths = new double[message.Length];
      for (int i = 0; i < message.Length; i++) {
	var glyph = glyphTypeface.CharacterToGlyphMap[message[i]];
	glyphs[i] = glyph;
	var advanceWidth = glyphTypeface.AdvanceWidths[glyph] * fontSize;
	advanceWidths[i] = advanceWidth;
      }
      // The baseline origin sits 10 units in and 20 down; a glyph run does not wrap, so a long
      // message runs past the rectangle.
      var point = new Point(10, 20);
      var glyphRun = new GlyphRun(glyphTypeface, 0, false, fontSize, glyphs, point, advanceWidths, null, null, null, null, null, null);
      var glyphRunDrawing = new GlyphRunDrawing(Brushes.Black, glyphRun);
      drawingGroup.Children.Add(glyphRunDrawing);
    }

    return drawingImage;
  }
}
}
