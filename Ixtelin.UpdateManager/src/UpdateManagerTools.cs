namespace Ixtelin.UpdateManager
{
    public static class UpdateManagerTools
    {
        /// <summary>
        /// The folder beside the executable that holds one subfolder per uninstaller.
        /// </summary>
        public static readonly string folderUninstaller = "Uninstallers";
    }
}
