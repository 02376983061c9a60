namespace Ixtelin.Toolkit.Controls {
using System.Windows;
using System.Windows.Controls;

/// <summary>
/// Attached Path for an Image: a pack URI, a component path of an assembly, or a file path
/// relative to the element's base URI. The image is loaded by an ImageGraphicPlugin kept on the
/// element; .gif files are animated.
/// </summary>
public static class Graphic {
  public static readonly DependencyProperty PathProperty =
    DependencyProperty.RegisterAttached("Path", typeof(string), typeof(Graphic), new PropertyMetadata(null, PathChanged));

  private static readonly DependencyProperty ImageGraphicPluginProperty =
    DependencyProperty.RegisterAttached("ImageGraphicPlugin", typeof(ImageGraphicPlugin), typeof(Graphic), new PropertyMetadata(null));

  public static string GetPath(DependencyObject obj) {
    return obj.GetValue(PathProperty) as string;
  }

  public static void SetPath(DependencyObject obj, string value) {
    obj.SetValue(PathProperty, value);
  }

  /// <summary>
  /// Only an Image gets a plugin; on other elements the path is stored and does nothing.
  /// </summary>
  private static void PathChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e) {
    var image = obj as Image;
    if (image == null)
      return;

    var plugin = image.GetValue(ImageGraphicPluginProperty) as ImageGraphicPlugin;
    if (plugin == null) {
      plugin = new ImageGraphicPlugin(image);
      image.SetValue(ImageGraphicPluginProperty, plugin);
    }
    plugin.Invalid();
  }
}
}
