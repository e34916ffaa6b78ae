/*
 * Returns the available extension type names as a <Response> whose <ExtensionTypes> element lists
 * each name in its own <Type> element. The parameterless constructor sets the Ok code for
 * XmlSerializer, and the list constructor stores the caller's list by reference.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ozeki.OzML.Commands.Result
{
    [XmlRoot("Response")]
    public class OzApi_CommandResult_ListExtensionTypes : OzApi_CommandResultStandard
    {
        /// <summary>
        /// XmlArrayItem wraps each plain string, so a name such as "Phone" serializes as
        /// &lt;Type&gt;Phone&lt;/Type&gt;.
        /// </summary>
        [XmlArray(ElementName = "ExtensionTypes")]
        [XmlArrayItem(ElementName = "Type")]
        [OzA_Api_Param("ExtensionTypes", "Returns the available extension types in <Type>extension type</Type> format.", "", true, false)]
        public List<string> ExtensionTypes{ get; set; }


        public OzApi_CommandResult_ListExtensionTypes()
            :base(OzApi_ResponseCodes.Ok) { }

        /// <summary>
        /// Stores the list without copying it; a null list leaves ExtensionTypes null.
        /// </summary>
        public OzApi_CommandResult_ListExtensionTypes(List<string> extensionTypes)
            :this()
        {
            ExtensionTypes = extensionTypes;
        }

        /// <summary>
        /// Fixed sample text, not produced by serializing an instance.
        /// </summary>
        public override string GetExampleXmlResponse()
        {
            return "<?xml version=\"1.0\"?>\r\n" +
                   "<Response xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n" +
                   "  <Code>200</Code>\r\n" +
                   "  <Message>Command successfully executed</Message>\r\n" +
                   "  <ExtensionTypes>\r\n" +
                   "    <Type>Phone</Type>\r\n" +
                   "    <Type>Ring group</Type>\r\n" +
                   "    <Type>Call queue</Type>\r\n" +
                   "    <Type>IVR extension</Type>\r\n" +
                   "    <Type>Voicemail</Type>\r\n" +
                   "    <Type>Conference</Type>\r\n" +
                   "    <Type>Echo test</Type>\r\n" +
                   "  </ExtensionTypes>\r\n" +
                   "</Response>";
        }
    }
}
