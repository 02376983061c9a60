namespace Ixtelin.Language
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// The texts of every language kept in one folder (see LanguageLocateModes). Each text file
    /// holds UTF-8 lines "key=value": the key is trimmed, the value is kept as written, lines
    /// without '=' and lines starting with '#' are skipped, and a later line with the same key
    /// wins. The resource is named after its folder. It starts in the language of the current UI
    /// culture when the folder has it, else in the first language found.
    /// </summary>
    public class DefaultLanguageResource : ILanguageResource
    {
        private const string TextFilePattern = "*.txt";

        private readonly string _dirPath;
        private readonly LanguageLocateModes _locateMode;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();
        private string _currentLanguageTag;

        public DefaultLanguageResource(string dirPath, LanguageLocateModes locateMode)
        {
            if (string.IsNullOrEmpty(dirPath)) throw new ArgumentNullException("dirPath");
            if (!Directory.Exists(dirPath)) throw new DirectoryNotFoundException("Language folder not found: " + dirPath);

            _dirPath = Path.GetFullPath(dirPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            _locateMode = locateMode;
            Name = Path.GetFileName(_dirPath);

            var tag = FindLanguageTag(CultureInfo.CurrentUICulture.Name) ?? GetLanguageTags().FirstOrDefault();
            if (tag != null)
            {
                _texts = LoadTexts(tag);
                _currentLanguageTag = tag;
            }
        }

        public string Name { get; private set; }

        public string CurrentLanguageTag
        {
            get { return _currentLanguageTag; }
        }

        public string this[string key]
        {
            get
            {
                string text;
                if (key != null && _texts.TryGetValue(key, out text))
                    return text;
                return null;
            }
        }

        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;

        /// <summary>
        /// The tags the folder holds texts for, in ordinal order.
        /// </summary>
        public IEnumerable<string> GetLanguageTags()
        {
            var names = _locateMode == LanguageLocateModes.Folder
                ? Directory.GetDirectories(_dirPath).Select(Path.GetFileName)
                : Directory.GetFiles(_dirPath, TextFilePattern).Select(Path.GetFileNameWithoutExtension);
            return names.OrderBy(p => p, StringComparer.OrdinalIgnoreCase).ToArray();
        }

        /// <summary>
        /// True when the folder holds this very language (ignoring case).
        /// </summary>
        public bool IsContains(string languageTag)
        {
            return GetLanguageTags().Any(p => string.Equals(p, languageTag, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when the folder holds this language or one it falls back to, "zh-Hant-TW" falling
        /// back to "zh-Hant" and then "zh".
        /// </summary>
        public bool IsSupported(string languageTag)
        {
            return FindLanguageTag(languageTag) != null;
        }

        /// <summary>
        /// Loads the texts of the language, or of the one it falls back to, and raises
        /// LanguageChanged when that is another language than the current one. An unsupported tag
        /// throws and leaves the current language in place.
        /// </summary>
        public void SetLanguageTag(string languageTag)
        {
            var tag = FindLanguageTag(languageTag);
            if (tag == null)
                throw new NotSupportedException("Language not supported: " + languageTag);

            var oldTag = _currentLanguageTag;
            if (string.Equals(tag, oldTag, StringComparison.OrdinalIgnoreCase))
                return;

            _texts = LoadTexts(tag);
            _currentLanguageTag = tag;

            var handler = LanguageChanged;
            if (handler != null)
                handler(this, new LanguageChangedEventArgs(oldTag, tag));
        }

        private string FindLanguageTag(string languageTag)
        {
            if (string.IsNullOrEmpty(languageTag))
                return null;

            var tags = GetLanguageTags();
            var tag = languageTag;
            while (true)
            {
                var found = tags.FirstOrDefault(p => string.Equals(p, tag, StringComparison.OrdinalIgnoreCase));
                if (found != null)
                    return found;

                var index = tag.LastIndexOf('-');
                if (index <= 0)
                    return null;
                tag = tag.Substring(0, index);
            }
        }

        private Dictionary<string, string> LoadTexts(string tag)
        {
            var files = _locateMode == LanguageLocateModes.Folder
                ? Directory.GetFiles(Path.Combine(_dirPath, tag), TextFilePattern).OrderBy(p => p, StringComparer.Ordinal).ToArray()
                : new[] { Path.Combine(_dirPath, tag + ".txt") };

            var texts = new Dictionary<string, string>();
            foreach (var file in files)
            {
                foreach (var line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    if (line.TrimStart().StartsWith("#"))
                        continue;

                    var index = line.IndexOf('=');
                    if (index < 0)
                        continue;

                    texts[line.Substring(0, index).Trim()] = line.Substring(index + 1);
                }
            }
            return texts;
        }
    }
}
