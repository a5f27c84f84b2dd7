/*
 * Parses an XML string into a new XmlDocument; malformed input makes LoadXml throw.
 */
using System.Xml;

namespace CommonBasic.Xml
{
	/// <summary>
	/// XML工具
	/// </summary>
	public class XmlUtil
	{
		public static XmlDocument GetDocFromString(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			return doc;
		}
	}
}
