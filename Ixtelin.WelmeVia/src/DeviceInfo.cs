/*
 * Describes a device for XML serialization: its capabilities as a Capabilities array of Capability
 * elements, a module list, a name and PID and VID numbers. The two hooks pass the serializer on to
 * each module in ModuleList in list order, so each module runs its own step after loading and
 * before saving.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    [System.Serializable]
    public class DeviceInfo : IPrePostSerialize
    {
        [XmlArray(ElementName = "Capabilities")]
        [XmlArrayItem("Capability")]
        public List<string> Capabilities { get; set; }
        public List<DeviceInfoModule> ModuleList { get; set; }
        public string Name { get; set; }
        public uint PID { get; set; }
        public uint VID { get; set; }

        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
            // A null ModuleList is skipped, so the hook then does nothing.
            if (ModuleList != null)
            {
                foreach (DeviceInfoModule module in ModuleList)
                {
                    module.OnPostDeserialize(xmlSerializer);
                }
            }
        }

        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
            if (ModuleList != null)
            {
                foreach (DeviceInfoModule module in ModuleList)
                {
                    module.OnPreSerialize(xmlSerializer);
                }
            }
        }
    }
}
