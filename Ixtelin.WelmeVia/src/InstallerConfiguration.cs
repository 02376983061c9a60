using System.Runtime.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// The servers the installer talks to, written beside the installer app as InstallerConfiguration.xml.
    /// </summary>
    [DataContract(Namespace = "")]
    public class InstallerConfiguration
    {
        [DataMember] public string DiscoveryEndpointName { get; set; }

        [DataMember] public string DiscoveryServerRoot { get; set; }

        [DataMember] public string Endpoint { get; set; }

        [DataMember] public string ServerRoot { get; set; }
    }
}
