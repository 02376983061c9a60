using System.Runtime.Serialization;

namespace Ixtelin.UpdateClient
{
    /// <summary>
    /// One module offered by the update server (a &lt;Module&gt; of its reply, read by
    /// XmlSerializer) and kept in the pending work list (DataContract). After a download,
    /// FileName is the local file.
    /// </summary>
    [DataContract]
    public class IxtelinUpdate
    {
        [DataMember] public string Name { get; set; } = "";
        [DataMember] public string DisplayName { get; set; } = "";
        [DataMember] public string Version { get; set; } = "";
        [DataMember] public string ModuleType { get; set; } = "";
        [DataMember] public string FileName { get; set; } = "";
        [DataMember] public int FileSize { get; set; }
        [DataMember] public string Checksum { get; set; } = "";
        [DataMember] public string ChecksumAlgorithm { get; set; } = "";
        [DataMember] public string DownloadURL { get; set; } = "";
        [DataMember] public int InstallationPriority { get; set; }
        [DataMember] public bool AlwaysExecute { get; set; }
        [DataMember] public bool AdminPrivilegeRequired { get; set; }
        [DataMember] public bool HideUpdateManager { get; set; }
        [DataMember] public bool RebootRequired { get; set; }
        [DataMember] public string InstallerType { get; set; } = "";
        [DataMember] public string InstallerArguments { get; set; } = "";
        [DataMember] public string InstallerRebootExitCode { get; set; } = "";
        [DataMember] public string CompressedType { get; set; } = "";
        [DataMember] public string CompressedExtractPath { get; set; } = "";
        [DataMember] public string CompressedLaunchApp { get; set; } = "";
        [DataMember] public string CompressedLaunchAppArguments { get; set; } = "";
    }
}
