namespace Ixtelin.Toolkit.Development
{
    using System.IO;

    /// <summary>
    /// An assembly reference with a HintPath, holding the full path of the referenced file.
    /// </summary>
    public class FileReference : Reference
    {
        string _fullPath;

        public FileReference(string name, string fullPath)
            : base(name)
        {
            _fullPath = fullPath;
        }

        /// <summary>
        /// The folder that holds the referenced file.
        /// </summary>
        public string DirectoryPath
        {
            get
            {
                return Path.GetDirectoryName(_fullPath);
            }
        }

        public override ReferenceCategories Category
        {
            get
            {
                return ReferenceCategories.File;
            }
        }
    }
}
