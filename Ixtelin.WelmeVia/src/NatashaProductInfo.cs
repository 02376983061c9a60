using System;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// This data structure represents the download content for Natasha
    /// </summary>
    [Serializable]
    [XmlType("ProductInfo")]
    public class NatashaProductInfo
    {
        /// <summary>
        /// Endpoint name as ESG and Synapse old service specified, required as stand-alone back-end service is not used anymore, but still need to see legacy node names
        /// </summary>
        public string EndpointName { get; set; }

        /// <summary>
        /// icon path, may be not necessary
        /// </summary>
        public string IconPath { get; set; }

        /// <summary>
        /// Display name of a product, e.g. "Ixtelin Synapse" 
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Where the files are located
        /// </summary>
        public string StoragePath { get; set; }

        /// <summary>
        /// Version of product. Only numbers and dots
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Unlike Version, this value is not restricted to numbers and dots, so it can hold the
        /// text shown to users.
        /// </summary>
        public string DisplayVersion { get; set; }
    }
}
