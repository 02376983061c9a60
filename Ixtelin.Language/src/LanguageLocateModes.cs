namespace Ixtelin.Language
{
    /// <summary>
    /// How DefaultLanguageResource finds a language's texts in its folder: one file
    /// "&lt;tag&gt;.txt" per language, or one sub-folder "&lt;tag&gt;" per language whose *.txt
    /// files are all read.
    /// </summary>
    public enum LanguageLocateModes
    {
        File,
        Folder
    }
}
