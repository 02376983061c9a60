using System.Runtime.Serialization;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// A device of InstallerManifest.xml whose updates are checked for by its USB product id.
    /// </summary>
    [DataContract(Name = "ManifestDevice", Namespace = "")]
    public class ManifestDevice
    {
        [DataMember(Name = "DevicePID")]
        public uint DevicePID { get; set; }
    }
}
