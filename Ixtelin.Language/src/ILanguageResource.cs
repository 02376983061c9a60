namespace Ixtelin.Language
{
    using System;

    /// <summary>
    /// A named set of texts in several languages. The indexer returns the text of a key in the
    /// current language, or null when it has none.
    /// </summary>
    public interface ILanguageResource
    {
        string Name { get; }
        string CurrentLanguageTag { get; }
        string this[string key] { get; }

        bool IsSupported(string languageTag);
        bool IsContains(string languageTag);
        void SetLanguageTag(string languageTag);

        event EventHandler<LanguageChangedEventArgs> LanguageChanged;
    }
}
