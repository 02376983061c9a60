namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// Which window the update manager shows: the updater, the installer (cycle text) or the
    /// setup-factory one.
    /// </summary>
    public enum UpdateManager_Mode
    {
        Undefined,
        Updater,
        Installer,
        SetupFactory
    }
}
