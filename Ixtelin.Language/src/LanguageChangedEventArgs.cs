namespace Ixtelin.Language
{
    using System;

    /// <summary>
    /// Raised after a resource has switched to another language.
    /// </summary>
    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(string oldLanguageTag, string newLanguageTag)
        {
            OldLanguageTag = oldLanguageTag;
            NewLanguageTag = newLanguageTag;
        }

        public string OldLanguageTag { get; private set; }
        public string NewLanguageTag { get; private set; }
    }
}
