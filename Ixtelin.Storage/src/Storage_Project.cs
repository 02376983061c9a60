namespace Ixtelin.Storage
{
    /// <summary>
    /// The product a run of the update manager works for; its name is given with -project and in
    /// the installer manifest.
    /// </summary>
    public enum Storage_Project
    {
        UNKNOWN,
        Synapse,
        SETUP_FACTORY
    }
}
