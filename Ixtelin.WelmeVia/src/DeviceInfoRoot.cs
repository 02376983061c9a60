using System;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Device-info reply of the server.
    /// </summary>
    [Serializable]
    [XmlType("COP")]
    public class DeviceInfoRoot : IPrePostSerialize
    {
        public DeviceInfo Device { get; set; }

        /// <summary>
        /// The hooks are passed on to Device, and a missing Device is skipped.
        /// </summary>
        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
            Device?.OnPostDeserialize(xmlSerializer);
        }

        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
            Device?.OnPreSerialize(xmlSerializer);
        }
    }

    /// <summary>
    /// Device-info request: this machine's platform and the device asked about.
    /// </summary>
    [Serializable]
    [XmlType("COP")]
    public class DeviceInfoRequestRoot
    {
        public DeviceInfoRequestRoot()
        {
        }

        public DeviceInfoRequestRoot(Platform platform, DeviceData device)
        {
            Platform = platform;
            Device = device;
        }

        public DeviceData Device { get; set; }

        public Platform Platform { get; set; }
    }

    /// <summary>
    /// One module the server lists for a device, with its product's info.
    /// </summary>
    [Serializable]
    [XmlType("Module")]
    public class DeviceInfoModule : IPrePostSerialize, IEquatable<DeviceInfoModule>
    {
        public string Name { get; set; }

        public ProductInfo ProductInfo { get; set; }

        public string Version { get; set; }

        public bool Equals(DeviceInfoModule other)
        {
            // Name matches ignoring case, Version only exactly, and null equals null for each.
            return other != null && string.Equals(Name, other.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(Version, other.Version);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceInfoModule);
        }

        public override int GetHashCode()
        {
            // Hashed on the name alone, so modules that differ only in version fall in the same
            // bucket and are told apart by Equals.
            return (Name ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
        }

        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
        }
    }
}
