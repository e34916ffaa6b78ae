using System.Security;
using System.Xml;

namespace CyneTra
{
    /// <summary>
    /// Helpers for reading XML with an XmlReader and writing XML text.
    /// </summary>
    public static class CyneTraXml
    {
        /// <summary>
        /// Escapes &amp;, &lt;, &gt;, quotes and apostrophes for element text and attribute values.
        /// </summary>
        public static string XmlEncode(string s)
        {
            return s == null ? "" : SecurityElement.Escape(s);
        }

        /// <summary>
        /// On an element node: gives its prefix, local name and attributes (name to value). The
        /// reader stays on the element.
        /// </summary>
        public static void ParseNodeElement(XmlReader reader, out string prefix, out string localName, out ozHashtable attributes)
        {
            prefix = reader.Prefix;
            localName = reader.LocalName;
            attributes = new ozHashtable();
            if (reader.HasAttributes)
            {
                while (reader.MoveToNextAttribute())
                    attributes[reader.Name] = reader.Value;
                reader.MoveToElement();
            }
        }

        /// <summary>
        /// The text content of the current element ("" for an empty element); the reader ends on
        /// the element's end tag.
        /// </summary>
        public static string ReadTextValue(XmlReader reader)
        {
            if (reader.NodeType == XmlNodeType.Element && reader.IsEmptyElement)
                return "";
            return reader.ReadString();
        }
    }
}
