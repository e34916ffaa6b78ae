using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using Ozeki.WbXml;

namespace Ozeki
{
    /// <summary>
    /// Over-the-air connection settings sent as an OMA client provisioning document
    /// (wap-provisioningdoc) by WAP push. Each kind of connection adds its own characteristics to
    /// the document (BuildXmlElementConcrateClassSpecific); the document goes out WBXML encoded,
    /// its attribute values as inline strings.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_OMA_OTA_Settings", Namespace = "Ozeki")]
    [OzA_NiceTypeName("OMA OTA Settings", ShortName = "OMA OTA")]
    [OzA_Icon("OzSMSMessage_OMA_OTA_Settings.svg", Mini16x16 = "OzSMSMessage_OMA_OTA_SettingsMini.png")]
    [KnownType(typeof(OzSMSMessage_Settings_GPRS))]
    [KnownType(typeof(OzSMSMessage_Settings_GSM_CSD))]
    public abstract class OzSMSMessage_OMA_OTA_Settings : OzWapPushBinarySMSMessage
    {
        /// <summary>WSP push header: transaction id, push PDU, header length, application/vnd.wap.connectivity-wbxml.</summary>
        const string WspPushHeaderConnectivity = "\u00EA\u0006\u0001\u00B6";

        // WBXML 1.3, public id of the PROV 1.0 DTD, UTF-8, empty string table.
        const byte WbxmlVersion = 0x03, PublicIdProv10 = 0x0B, CharsetUtf8Mib = 0x6A;
        const byte TokenEnd = 0x01, TokenStrI = 0x03, HasAttributes = 0x80, HasContent = 0x40;

        static readonly Dictionary<string, byte> TagTokens = new Dictionary<string, byte>
        {
            { "wap-provisioningdoc", 0x05 }, { "characteristic", 0x06 }, { "parm", 0x07 }
        };

        static readonly Dictionary<string, byte> AttributeTokens = new Dictionary<string, byte>
        {
            { "name", 0x05 }, { "value", 0x06 }, { "version", 0x45 }, { "type", 0x50 }
        };

        /// <summary>
        /// Authentication types of a connection login.
        /// </summary>
        public enum SmsLoginType
        {
            [OzA_NiceTypeName("PAP")]
            PAP,
            [OzA_NiceTypeName("CHAP")]
            CHAP
        }

        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_Form("NameOfSettings", Type = typeof(OzGPC_TextBox), Label = "Name of settings", TabPage = "General", GroupBox = "Connection Settings", Order = -1)]
        public string NameOfSettings { get; set; }

        /// <summary>True when NapId names the network access point of the document.</summary>
        protected bool HasNapId { get; set; }

        protected string NapId { get; set; }

        /// <summary>True when the document defines a proxy; connections behind a proxy get no INTERNET parm.</summary>
        protected bool HasProxyId { get; set; }

        /// <summary>
        /// Sets the NAP id when the connection gives none of its own: the name of the settings.
        /// </summary>
        protected virtual void SetNapAddress()
        {
            HasNapId = true;
            NapId = NameOfSettings;
        }

        /// <summary>
        /// Adds the characteristics of the connection to the document.
        /// </summary>
        protected abstract void BuildXmlElementConcrateClassSpecific(ref ozXMLElement root);

        /// <summary>
        /// Checks the settings before sending; errorMessage is empty when they are valid.
        /// </summary>
        public virtual void Validate(List<OzInvalidValue> invalidValues, out string errorMessage)
        {
            errorMessage = string.IsNullOrEmpty(NameOfSettings) ? "Please give the name of the settings!" : string.Empty;
        }

        /// <summary>
        /// The provisioning document: the version 1.0 root with the connection's characteristics.
        /// </summary>
        public ozXMLElement BuildXmlDocument()
        {
            HasNapId = false;
            NapId = null;
            SetNapAddress();
            ozXMLElement root = new ozXMLElement("wap-provisioningdoc");
            root.addAttribute("version", "1.0");
            BuildXmlElementConcrateClassSpecific(ref root);
            return root;
        }

        protected override string ConvertToMessageText()
        {
            return BuildXmlDocument().ToString();
        }

        public override string EncodeMessageData()
        {
            var body = new List<byte> { WbxmlVersion, PublicIdProv10, CharsetUtf8Mib, 0x00 };
            EncodeElement(BuildXmlDocument(), body);
            var sb = new StringBuilder(WspPushHeaderConnectivity);
            foreach (byte b in body) sb.Append((char)b);
            MessageData = sb.ToString();
            return MessageData;
        }

        /// <summary>
        /// One element: its tag token (with the attribute and content bits), the attributes as
        /// attribute token + inline string, END, then the children and END.
        /// </summary>
        static void EncodeElement(ozXMLElement element, List<byte> output)
        {
            byte tag;
            if (!TagTokens.TryGetValue(element.elementName, out tag))
                throw new InvalidOperationException("Unknown element in provisioning document: " + element.elementName);
            bool hasAttributes = element.attributeNames.Count > 0;
            bool hasContent = element.children.Count > 0;
            if (hasAttributes) tag |= HasAttributes;
            if (hasContent) tag |= HasContent;
            output.Add(tag);
            if (hasAttributes)
            {
                for (int i = 0; i < element.attributeNames.Count; i++)
                {
                    byte attribute;
                    if (!AttributeTokens.TryGetValue(element.attributeNames[i], out attribute))
                        throw new InvalidOperationException("Unknown attribute in provisioning document: " + element.attributeNames[i]);
                    output.Add(attribute);
                    output.Add(TokenStrI);
                    output.AddRange(Encoding.UTF8.GetBytes(element.attributeValues[i] ?? ""));
                    output.Add(0x00);
                }
                output.Add(TokenEnd);
            }
            if (hasContent)
            {
                foreach (ozXMLElement child in element.children)
                    EncodeElement(child, output);
                output.Add(TokenEnd);
            }
        }

        /// <summary>
        /// The AUTHTYPE value of a login type.
        /// </summary>
        protected string ConvertLoginTypeToString(SmsLoginType loginType)
        {
            switch (loginType)
            {
                case SmsLoginType.CHAP: return "CHAP";
                default: return "PAP";
            }
        }
    }
}
