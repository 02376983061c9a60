/*
 * Loads the picture named by an Image's Graphic path and assigns it as the Image's source. Invalid
 * coalesces requests into one dispatcher callback to Update, which disposes any running GIF player
 * and opens a stream through LoadStream. Update then hands .gif paths to a new GifPlayer, decodes
 * the first frame of anything else, and on failure shows a drawn image carrying the error message.
 * LoadStream classifies the path as a compiled resource, a declared content file or a loose file,
 * using static per-assembly caches. Loaded and Unloaded resume or dispose the GIF player.
 */
namespace Ixtelin.Toolkit.Controls {
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using Ixtelin.Toolkit.Development;
using Ixtelin.Toolkit.Common;

internal class ImageGraphicPlugin {

    private enum PathCategories {
        Resource,
        Content,
        File
    }

    private static readonly Regex _pathRegex = new Regex(@"^(?<prefix>pack://application:,,,)?(/(?<assemblyName>[^;]+)(;[^;]+){0,2};component/)?(?<path>.+)$", RegexOptions.IgnoreCase);

    private Image _image;
    private bool _isNeedUpdate;

    private GifPlayer _gifPlayer;

    /// <summary>
    /// Keyed by assembly simple name and shared by all instances; entries are filled on first
    /// lookup and never cleared.
    /// </summary>
    private static Dictionary<string, string[]> _resourcePathCache = new Dictionary<string, string[]>();
    private static Dictionary<string, string[]> _contentPathCache = new Dictionary<string, string[]>();

    public ImageGraphicPlugin(Image image) {
      _image = image;
      image.Loaded += Image_Loaded;
      image.Unloaded += Image_Unloaded;
    }

    public void Invalid() {
      if (!_image.Dispatcher.CheckAccess()) {
	throw new Exception("Must be call on UI thread.");
      }

      // Repeated calls before the callback runs schedule only one Update; the flag is cleared at
      // the start of Update, so changes made during it queue another.
      if (_isNeedUpdate) {
	return;
      }
      _isNeedUpdate = true;

      _image.Dispatcher.BeginInvoke((Action)Update);
    }

    public void Update() {
      _isNeedUpdate = false;

      var image = _image;
      var path = Graphic.GetPath(image);
      var baseUri = ((IUriContext)image).BaseUri;

      // The previous player is disposed before loading, even when the new load fails and the error
      // image replaces it.
      if (_gifPlayer != null) {
	_gifPlayer.Dispose();
	_gifPlayer = null;
      }

      Stream stream;
      try {
	stream = LoadStream(baseUri, path);
      }
      catch (Exception ex) {
	// The exception message becomes the placeholder text, for example File not found; before
	// layout ActualWidth and ActualHeight are 0, so the placeholder is 100 by 50.
	image.Source = CreateDefaultImage(image.ActualWidth, image.ActualHeight, Brushes.OrangeRed, ex.Message);
	return;
      }

      try {
	// Only the extension, compared ignoring case, decides the GIF route, so a.GIF plays as well.
	if (string.Equals(System.IO.Path.GetExtension(path), ".gif", StringComparison.InvariantCultureIgnoreCase)) {
	  _gifPlayer = new GifPlayer();
	  image.Source = _gifPlayer.Play(stream, _image.IsLoaded);
	}
	else {
	  // OnLoad decodes the whole image while the stream is open, which lets the finally block
	  // dispose it.
	  var decoder = BitmapDecoder.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
	  if (decoder.Frames.Count > 0) {
	    image.Source = decoder.Frames[0];
	  }
	  else {
	    image.Source = CreateDefaultImage(image.ActualWidth, image.ActualHeight, Brushes.OrangeRed, "Zero frame");
	  }
	}
      }
      catch{
	image.Source = CreateDefaultImage(image.ActualWidth, image.ActualHeight, Brushes.OrangeRed, "Decode failed");
      }
      finally {
	stream.Dispose();
      }
    }

    private void Image_Loaded(object sender, RoutedEventArgs e) {
      if (_gifPlayer != null) {
	_gifPlayer.Resume();
      }
    }

    private void Image_Unloaded(object sender, RoutedEventArgs e) {
      if (_gifPlayer != null) {
	_gifPlayer.Dispose();
	_gifPlayer = null;
      }
    }

    private static Stream LoadStream(Uri baseUri, string path) {
      // Every failure is thrown as an exception whose message Update shows in the placeholder.
      if (string.IsNullOrWhiteSpace(path)) {
	throw new Exception("Empty path");
      }

      var match = _pathRegex.Match(path);
      if (!match.Success) {
	throw new Exception("Invalid path");
      }

      var assemblyNameGroup = match.Groups["assemblyName"];
      var pathGroup = match.Groups["path"];

      var correctedPath = pathGroup.Value.TrimStart('/');

      string assemblyPath;
      PathCategories pathCategory;
      Assembly assembly;

      // An explicit assembly must already be loaded in the AppDomain, matched by simple name, and
      // only its resources or content files count; a loose file is not looked up.
      if (assemblyNameGroup.Success) {
	var assemblyName = assemblyNameGroup.Value;
	assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.GetName().Name == assemblyName);

	if (assembly == null) {
	  throw new Exception(string.Format("{0} not found", assemblyName));
	}

	pathCategory = GetPathCategory(assembly, correctedPath);
	if (pathCategory == PathCategories.File) {
	  throw new Exception("Path not found");
	}

	assemblyPath = GetAssemblyPath(baseUri, assembly);
      }
      else {
	// Without an assembly name, lookup starts from the base URI: a pack base URI names an assembly
	// to try before the entry assembly, while a file base URI or none uses the entry assembly,
	// with the file base URI's directory for content and loose files.
	assemblyPath = GetLocalDirectoryFromBaseUri(baseUri, out assembly);
	if (assembly != null) {
	  pathCategory = GetPathCategory(assembly, correctedPath);

	  if (pathCategory == PathCategories.File) {
	    assembly = Assembly.GetEntryAssembly();
	    pathCategory = GetPathCategory(assembly, correctedPath);
	    // Clearing the directory makes a content file resolve against the entry assembly's folder
	    // and a loose file against the current working directory, rather than the base URI's
	    // directory.
	    assemblyPath = null;
	  }
	}
	else {
	  assembly = Assembly.GetEntryAssembly();
	  pathCategory = GetPathCategory(assembly, correctedPath);
	}
      }

      Stream stream = null;
      if (pathCategory == PathCategories.Resource) {
	// The stream is read through a rebuilt pack URI using the chosen assembly's simple name, so a
	// path that named no assembly still resolves against the one picked above.
	var uri = new Uri(string.Format("pack://application:,,,/{0};component/{1}", assembly.GetName().Name, correctedPath), UriKind.Absolute);

	try {
	  stream = Application.GetResourceStream(uri).Stream;
	}
	catch (Exception ex) {
	  // Wrapping keeps the placeholder text at Read resource failed while the inner exception
	  // keeps the cause.
	  throw new Exception("Read resource failed", ex);
	}
      }
      else if (pathCategory == PathCategories.Content || pathCategory == PathCategories.File) {
	string physicalPath;
	if (string.IsNullOrEmpty(assemblyPath)) {
	  // The assembly here is the entry assembly: a content file of it sits in its folder, a loose
	  // file is relative to the process working directory.
	  physicalPath = pathCategory == PathCategories.Content ? Path.Combine(GetAssemblyPath(baseUri, assembly), correctedPath) : Path.GetFullPath(correctedPath);
	}
	else {
	  physicalPath = Path.Combine(assemblyPath, correctedPath);
	}

	// Checked first so a missing file reports File not found rather than the message of the open
	// call.
	if (!File.Exists(physicalPath)) {
	  throw new Exception("File not found");
	}
	try {
	  stream = new FileStream(physicalPath, FileMode.Open, FileAccess.Read);
	}
	catch (Exception ex) {
	  throw new Exception("Read file failed", ex);
	}
      }
      else {
	throw new Exception("Unkown path category");
      }

      return stream;
    }

    /// <summary>
    /// Returns a directory for resolving content files and, for a pack base URI, the assembly named
    /// in it. A file base URI gives the directory of its local path and leaves assembly null.
    /// </summary>
    private static string GetLocalDirectoryFromBaseUri(Uri baseUri, out Assembly assembly) {
      assembly = null;

      if (baseUri == null) {
	return null;
      }

      // IsAbsoluteUri is tested first because Scheme throws on a relative URI.
      if (baseUri.IsAbsoluteUri && baseUri.Scheme == Uri.UriSchemeFile) {
	return Path.GetDirectoryName(baseUri.LocalPath);
      }

      // The original text is matched because a pack base URI carries the assembly name in it; if
      // that assembly is not loaded, null is returned and assembly stays null.
      var match = _pathRegex.Match(baseUri.OriginalString);
      if (!match.Success) {
	return null;
      }

      var assemblyNameGroup = match.Groups["assemblyName"];
      if (!assemblyNameGroup.Success) {
	return null;
      }

      var assemblyName = assemblyNameGroup.Value;
      assembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(p => p.GetName().Name == assemblyName);

      if (assembly != null) {
	return GetAssemblyPath(baseUri, assembly);
      }

      return null;
    }

    private static string GetAssemblyPath(Uri baseUri, Assembly assembly) {
      // At design time the directory comes from the project model: the project's own folder when
      // the assembly is the project itself, else the folder of a file or project reference with
      // that name; any other case falls through to the runtime path.
      if (DesignerHelper.IsDesignMode) {
	var path = Uri.UnescapeDataString(baseUri.AbsolutePath);

	Project project = ProjectFactory.GetProject(path);
	if (project != null) {
	  var assemblyName = assembly.GetName().Name;

	  if (project.Name == assemblyName) {
	    return project.DirectoryPath;
	  }

	  Development.Reference reference = project.GetReference(assemblyName);
	  if (reference != null) {
	    if (reference.Category == ReferenceCategories.File) {
	      return (reference as FileReference).DirectoryPath;
	    }
	    else if (reference.Category == ReferenceCategories.Project) {
	      return (reference as ProjectReference).ProjectDirectoryPath;
	    }
	  }
	}
      }

      // CodeBase is a URI, so its path is unescaped, turning %20 into a space, before the
      // directory is taken.
      var assemblyPath = assembly.CodeBase;
      var assemblyUriBuilder = new UriBuilder(assemblyPath);
      var localPath = Uri.UnescapeDataString(assemblyUriBuilder.Path);
      return System.IO.Path.GetDirectoryName(localPath);
    }

    /// <summary>
    /// Draws the same placeholder as the icon fallback: a background rectangle of the given size,
    /// or 100 by 50 when that size is unusable, with the message in 10-unit Arial.
    /// </summary>
    private static ImageSource CreateDefaultImage(double width, double height, Brush background, string message) {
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
	  return null;
	}

	var glyphs = new ushort[message.Length];
	var advanceWidths = new double[message.Length];
	for (int i = 0; i < message.Length; i++) {
	  var glyph = glyphTypeface.CharacterToGlyphMap[message[i]];
	  glyphs[i] = glyph;
	  var advanceWidth = glyphTypeface.AdvanceWidths[glyph] * fontSize;
	  advanceWidths[i] = advanceWidth;
	}
	var point = new Point(10, 20);
	var glyphRun = new GlyphRun(glyphTypeface, 0, false, fontSize, glyphs, point, advanceWidths, null, null, null, null, null, null);
	var glyphRunDrawing = new GlyphRunDrawing(Brushes.Black, glyphRun);
	drawingGroup.Children.Add(glyphRunDrawing);
      }

      return drawingImage;
    }

    //http://msdn.microsoft.com/en-us/library/cc295931(v=expression.40).aspx
    private static PathCategories GetPathCategory(Assembly assembly, string path) {
      // Resource is checked before content, so a path listed in both is read as a resource; a path
      // in neither is treated as a loose file.
      if (IsResource(assembly, path)) {
	return PathCategories.Resource;
      }

      if (IsContent(assembly, path)) {
	return PathCategories.Content;
      }

      return PathCategories.File;
    }

    private static bool IsResource(Assembly assembly, string path) {
      var paths = GetResourcePaths(assembly);
      foreach (var resourcePath in paths) {
	// Matching ignores case, so Images/Logo.png finds images/logo.png.
	if (string.Equals(resourcePath, path, StringComparison.InvariantCultureIgnoreCase)) {
	  return true;
	}
      }
      return false;
    }

    private static bool IsContent(Assembly assembly, string path) {
      //contentFileAttribute
      var paths = GetContentPaths(assembly);
      foreach (var contentPath in paths) {
	if (string.Equals(contentPath, path, StringComparison.InvariantCultureIgnoreCase)) {
	  return true;
	}
      }
      return false;
    }

    private static string[] GetResourcePaths(Assembly assembly) {
      var baseName = assembly.GetName().Name;

      if (_resourcePathCache.ContainsKey(baseName)) {
	return _resourcePathCache[baseName];
      }

      // Compiled WPF resources sit in the manifest resource named after the assembly plus
      // .g.resources; an assembly without it caches an empty list, so every path falls through to
      // content or file.
      var resourceName = baseName + ".g.resources";

      string[] paths;
      using (var stream = assembly.GetManifestResourceStream(resourceName)) {
	if (stream == null) {
	  paths = new string[] { };
	}
	else {
	  using (var reader = new ResourceReader(stream)) {
	    // Keys lose any leading slash so they compare equal to the trimmed path from LoadStream.
	    paths = reader.Cast<DictionaryEntry>().Select(p => p.Key.ToString().TrimStart('/')).ToArray();
	  }
	}
      }
      _resourcePathCache[baseName] = paths;

      return paths;
    }

    private static string[] GetContentPaths(Assembly assembly) {
      var baseName = assembly.GetName().Name;

      if (_contentPathCache.ContainsKey(baseName)) {
	return _contentPathCache[baseName];
      }

      // Content files are those declared by AssemblyAssociatedContentFileAttribute on the
      // assembly, with paths trimmed the same way as resource keys.
      var paths = assembly.GetCustomAttributes(typeof(System.Windows.Resources.AssemblyAssociatedContentFileAttribute), true).Cast<System.Windows.Resources.AssemblyAssociatedContentFileAttribute>().Select(p => p.RelativeContentFilePath.TrimStart('/')).ToArray();
      _contentPathCache[baseName] = paths;

      return paths;
    }
  }
}
