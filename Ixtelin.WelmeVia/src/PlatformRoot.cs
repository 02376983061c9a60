/*
 * Wraps a single Platform as the root of a platform request, serialized under the XML type name
 * COP; both serialization hooks do nothing.
 */
using System;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    [Serializable()]
    [XmlType("COP")] //Refers to COP request sample manifest.
    public class PlatformRoot : IPrePostSerialize
    {
        public PlatformRoot()
        {
        }

        public PlatformRoot(Platform platform)
        {
            Platform = platform;
        }

        public Platform Platform { get; set; }

        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
        }

        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
        }
    }
}
