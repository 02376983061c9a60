// Stand-in for the Windows API Code Pack's CommonOpenFileDialog, which no package source serves:
// it hands on to the WinForms folder dialog (its one caller picks a folder).
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
    }

    public class CommonOpenFileDialog
    {
        public bool AddToMostRecentlyUsedList { get; set; }
        public bool AllowNonFileSystemItems { get; set; }
        public string DefaultDirectory { get; set; }
        public bool EnsureFileExists { get; set; }
        public bool EnsurePathExists { get; set; }
        public bool EnsureReadOnly { get; set; }
        public bool EnsureValidNames { get; set; }
        /// <summary>
        /// The chosen folder once ShowDialog returned Ok.
        /// </summary>
        public string FileName { get; private set; }
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public bool ShowPlacesList { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Opens at InitialDirectory, else at DefaultDirectory.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            string start = !string.IsNullOrEmpty(InitialDirectory) ? InitialDirectory : DefaultDirectory;
            using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = start ?? string.Empty, ShowNewFolderButton = true })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return CommonFileDialogResult.Cancel;
                }

                FileName = dialog.SelectedPath;
            }

            return CommonFileDialogResult.Ok;
        }
    }
}
