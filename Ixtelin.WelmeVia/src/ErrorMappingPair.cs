using System;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// One exit code mapping as the manifest sends it (element ErrorMapping).
    /// </summary>
    [Serializable]
    [XmlType("ErrorMapping")]
    public class ErrorMappingPair
    {
        public int ErrorCode { get; set; }

        public InstallerErrorCodes ErrorTypeEnum { get; set; }
    }
}
