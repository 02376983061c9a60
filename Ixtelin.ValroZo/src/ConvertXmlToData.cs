/*
 * Wraps a bare XML fragment in a root element named by the caller and deserializes the result into
 * the requested type.
 */
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace Ixtelin.ValroZo
{
	internal static class ConvertXmlToData
	{
		public static TType Convert<TType>(string data, string arrayType) where TType : class
		{
			StringBuilder sb = new StringBuilder();
			// For example, data "<A/><A/>" with arrayType "List" becomes "<List>", the fragment
			// and "</List>" on separate lines.
			sb.AppendLine(string.Format("<{0}>", arrayType));
			sb.AppendLine(data);
			sb.AppendLine(string.Format("</{0}>", arrayType));

			string xml = sb.ToString();

			TType arr;
			XmlSerializer serializer = new XmlSerializer(typeof(TType));
			using (TextReader reader = new StringReader(xml))
			{
				using (XmlReader xmlReader = XmlReader.Create(reader))
				{
					// The "as" cast yields null instead of throwing if the result is not a TType.
					arr = serializer.Deserialize(xmlReader) as TType;
				}
			}

			return arr;
		}
	}
}
