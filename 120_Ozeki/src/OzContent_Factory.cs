/*
 * Maps XML root element names to content types and deserializes content from XML text. The lazily
 * created singleton scans all assemblies once for OzContent subclasses and registers each one
 * under its XmlType name, or failing that its DataContract name, or its class name when the
 * attribute name is empty. Parse looks up the document's root name in that static map and
 * deserializes the HTML-decoded text as the matching type.
 */
using System;
using System.Collections.Concurrent;
using System.Xml.Linq;

namespace Ozeki
{
    public class OzContent_Factory
    {
        private static OzContent_Factory _instance;
        private static readonly object _sync = new object();

        /// <summary>
        /// Static and shared by every caller; it is filled only by the constructor and read by
        /// Parse.
        /// </summary>
        private static ConcurrentDictionary<string, Type> _contentTypes = new ConcurrentDictionary<string, Type>();

        public static OzContent_Factory Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzContent_Factory();
                        }
                    }
                }
                return _instance;
            }
        }

        private OzContent_Factory()
        {
            Type[] derived = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzContent), false);
            foreach (Type type in derived)
            {
                AddTemplate(type);
            }
        }

        private void AddTemplate(Type type)
        {
            // An XmlType attribute takes precedence, so a type carrying both attributes is
            // registered only under its XmlType name.
            if (XMlType_Attribute(type))
                return;

            DataContractType_Attribute(type);
        }

        private bool XMlType_Attribute(Type type)
        {
            object[] xmlTypeAttributes = (object[])type.GetCustomAttributes(typeof(System.Xml.Serialization.XmlTypeAttribute), true);
            if (xmlTypeAttributes == null || xmlTypeAttributes.Length == 0)
                return false;

            System.Xml.Serialization.XmlTypeAttribute attribute = xmlTypeAttributes[0] as System.Xml.Serialization.XmlTypeAttribute;

            string key = GetKey(type, attribute.TypeName);

            // TryAdd keeps the first type registered under a key; a later type with the same key
            // is dropped silently.
            _contentTypes.TryAdd(key, type);

            return true;
        }

        private void DataContractType_Attribute(Type type)
        {
            object[] attributes = (object[])type.GetCustomAttributes(typeof(System.Runtime.Serialization.DataContractAttribute), true);
            if (attributes == null || attributes.Length == 0)
                return;

            System.Runtime.Serialization.DataContractAttribute attribute = attributes[0] as System.Runtime.Serialization.DataContractAttribute;

            string key = GetKey(type, attribute.Name);

            _contentTypes.TryAdd(key, type);
        }

        private string GetKey(Type type, string name)
        {
            // An empty or null attribute name falls back to the class name, e.g. a DataContract
            // without Name on a class called OzContent_X yields the key "OzContent_X".
            if (!string.IsNullOrEmpty(name))
                return name;

            else
                return type.Name;
        }

        public OzContent Parse(string parse)
        {
            XDocument xDocument = XDocument.Parse(parse);
            XElement root = xDocument.Root;

            // XName.ToString gives "{namespace}local" when the root has a namespace, so only a
            // root whose full name equals a registered key matches; malformed XML makes
            // XDocument.Parse throw first.
            string key = root.Name.ToString();
            Type type = null;

            if (_contentTypes.TryGetValue(key, out type))
            {
                // The whole input is HTML-decoded before deserializing, so entity-escaped text
                // inside the XML reaches the serializer decoded.
                string unescaped = OzHttpUtility.HtmlDecode(parse);

                return OzSerialize.DeserializeXml(type, unescaped) as OzContent;
            }
            else
            {
                // An unregistered root name yields null rather than an exception.
                return null;
            }
        }

    }
}
