/*
 * Returns the extension list as a <Response> containing <Extensions> with one <ExtensionSummary>
 * per OzExtensionSummaryModel. The parameterless constructor supplies the Ok code and is the one
 * XmlSerializer uses, while the list constructor chains to it and keeps the caller's list as
 * given. GetExampleXmlResponse returns fixed sample text for documentation.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Ozeki.OzML.Models;

namespace Ozeki.OzML.Commands.Result
{
    [XmlRoot("Response")]
    public class OzApi_CommandResult_ListExtensions : OzApi_CommandResultStandard
    {
        /// <summary>
        /// The child element names of each summary (Id, PhoneNumber, Type and State in the sample)
        /// come from OzExtensionSummaryModel, not from this class.
        /// </summary>
        [XmlArray(ElementName = "Extensions")]
        [XmlArrayItem(ElementName = "ExtensionSummary")]
        [OzA_Api_Param("Extensions", "Between <ExtensionSummary> nodes it contains the ID and the Type parameter of the extension.", "", true, false)]
        public List<OzExtensionSummaryModel> Extensions { get; set; }

        public OzApi_CommandResult_ListExtensions()
            : base(OzApi_ResponseCodes.Ok) { }

        /// <summary>
        /// Assigns the reference directly, so this result and the caller share one list.
        /// </summary>
        public OzApi_CommandResult_ListExtensions(List<OzExtensionSummaryModel> extensions)
            :this()
        {
            Extensions = extensions;
        }

        /// <summary>
        /// Written by hand; changing an XmlArray or XmlArrayItem name above also needs this text
        /// changed to match.
        /// </summary>
        public override string GetExampleXmlResponse()
        {
            return "<?xml version=\"1.0\"?>\r\n" +
                   "<Response xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\">\r\n" +
                   "  <Code>200</Code>\r\n" +
                   "  <Message>Command successfully executed</Message>\r\n" +
                   "  <Extensions>\r\n" +
                   "    <ExtensionSummary>\r\n" +
                   "      <Id>101@localhost</Id>\r\n" +
                   "      <PhoneNumber>101</PhoneNumber>\r\n" +
                   "      <Type>Phone</Type>\r\n" +
                   "      <State>Disconnected</State>\r\n" +
                   "    </ExtensionSummary>\r\n" +
                   "    <ExtensionSummary>\r\n" +
                   "      <Id>106@localhost</Id>\r\n" +
                   "      <PhoneNumber>102</PhoneNumber>\r\n" +
                   "      <Type>IVR extension</Type>\r\n" +
                   "      <State>Connected</State>\r\n" +
                   "    </ExtensionSummary>\r\n" +
                   "    <ExtensionSummary>\r\n" +
                   "      <Id>107@localhost</Id>\r\n" +
                   "      <PhoneNumber>103</PhoneNumber>\r\n" +
                   "      <Type>Echo test</Type>\r\n" +
                   "      <State>Connected</State>\r\n" +
                   "    </ExtensionSummary>\r\n" +
                   "  </Extensions>\r\n" +
                   "</Response>";
        }
    }
}
