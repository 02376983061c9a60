using System.Runtime.Serialization;

namespace Ixtelin.UpdateManager
{
    /// <summary>
    /// A product of InstallerManifest.xml whose updates are checked for.
    /// </summary>
    [DataContract(Name = "ManifestProduct", Namespace = "")]
    public class ManifestProduct
    {
        [DataMember(Name = "ProductName")]
        public string ProductName { get; set; }
        [DataMember(Name = "InstallIxtelinDevices")]
        public bool InstallIxtelinDevices { get; set; }
    }
}
