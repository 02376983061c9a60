using System;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Defines a device in a client request.
    /// PID is the CURRENT PID
    /// VID is the ORIGINAL/CURRENT VID
    /// </summary>
    [Serializable()]
    [XmlType("Device")] //Refers to COP request sample manifest.
    public class DeviceData
    {
        /// <summary>
        /// The parameterless constructor is required by XmlSerializer.
        /// </summary>
        public DeviceData()
        {
        }

        /// <summary>
        /// The PID may carry instance bits in its upper 16 bits; DownloadProductInfo masks them
        /// off.
        /// </summary>
        public DeviceData(uint vid, uint pid)
        {
            VID = vid;
            PID = pid;
        }

        public uint PID { get; set; }

        public uint VID { get; set; }
    }
}
