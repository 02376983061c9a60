/*
 * Root of the manifest reply, with XML type name COP, carrying the platform, the product list and
 * two status objects. Both hooks walk ProductList, and each product passes them on to its modules,
 * so calling OnPostDeserialize here fills the parsed fields of the whole tree; a null ProductList
 * is skipped.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    [System.Serializable()]
    [XmlType("COP")] //Refers to COP request sample manifest.
    public class ServerManifestRoot : IPrePostSerialize
    {
        public Platform Platform { get; set; }

        public List<Product> ProductList { get; set; }

        public RequestStatus RequestStatus { get; set; }

        public ErrorStatus Status { get; set; }

        public void OnPostDeserialize(IXmlSerializer xmlSerializer)
        {
            if (ProductList != null)
            {
                foreach (var product in ProductList)
                {
                    product.OnPostDeserialize(xmlSerializer);
                }
            }
        }

        public void OnPreSerialize(IXmlSerializer xmlSerializer)
        {
            if (ProductList != null)
            {
                foreach (var product in ProductList)
                {
                    product.OnPreSerialize(xmlSerializer);
                }
            }
        }
    }
}
