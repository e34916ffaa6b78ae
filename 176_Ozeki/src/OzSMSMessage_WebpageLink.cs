/*
 * Defines the WAP Push webpage-link SMS messages and the form helpers that sit around them.
 * OzSMSMessage_WebpageLink holds the WapUrl that its two sealed subclasses share. The Service
 * Indication subclass also carries text and a five-level action, while the Service Loading
 * subclass has a three-level action. Each subclass gives a readable XML form through
 * ConvertToMessageText and a binary form through EncodeMessageData, which writes a fixed prefix
 * plus token characters into MessageData and replaces a recognised URL scheme with one token. A
 * URL validator, two type selectors and a charset configuration class complete the file.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Globalization;
using System.Collections.Generic;

namespace Ozeki
{
    #region OzSMSMessage_WebpageLink

    /// <summary>
    /// Base class for the two link messages; both encoders read WapUrl, so it must be non-null
    /// before EncodeMessageData is called.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WebpageLink", Namespace = "Ozeki")]
    [OzA_Icon("OzSMSMessage_WebpageLink.svg", Mini16x16 = "Message_WebpageLink.gif")]
    [OzA_NiceTypeName("Webpage Link (WAP Push)", ShortName = "Webpage Link")]
    public class OzSMSMessage_WebpageLink : OzWapPushBinarySMSMessage
    {
        /// <summary>
        /// Holds the same icon file name that the OzA_Icon attribute on this class uses.
        /// </summary>
        public const string WebLinkTypeIcon = "OzSMSMessage_WebpageLink.svg";

        [DataMember]
        [OzA_List("WapUrl", Type = typeof(OzGPC_Hyperlink))]
        [OzA_Form("WapUrl", Type = typeof(OzGPC_UrlBox), Label = "WAP URL",
           GroupBox = "Sms settings", TabPage = "General", Order = -1)]
        [OzA_Validator(typeof(OzValidator_WapUrl))]
        public string WapUrl { get; set; }

        /// <summary>
        /// Builds the list-view summary: a horizontal list with 5px spacing, holding a label and
        /// then the preview icon from GetPreviewIconGPC.
        /// </summary>
        protected override OzGPC GetDescriptionGPC()
        {
            OzGPC_List lst = new OzGPC_List { Orientation = OzListItemType.Horizontal, ItemDistance = "5px" };

            // A null WapUrl concatenates as an empty string, so the label text is at least "WAP
            // URL: " before it is passed with 30 to CyneTraStrings.Substring.
            lst.Add<OzGPC_Label>(new OzGPC_Label(CyneTraStrings.Substring("WAP URL: " + WapUrl, 30)));
            lst.Add(GetPreviewIconGPC());

            return lst;
        }
    }
    #endregion

    #region OzValidator_WapUrl
    public class OzValidator_WapUrl : OzValidator
    {
        public override string ShortDescription
        {
            get { return "WAP URL must be started with http://"; }
        }
        public override string LongDescription
        {
            get { return "WAP URL must be started with http://"; }
        }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";
            string parameter = param.ToString();
            return !((string.IsNullOrEmpty(parameter)) || (!parameter.StartsWith("http://")));
        }
    }
    #endregion

    #region OzSMSMessage_WebpageLink_ServiceIndication
    /// <summary>
    /// Service Indication push message: a URL, a signal action and a text shown to the user.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WebpageLink_ServiceIndication", Namespace = "Ozeki")]
    [OzA_Icon("OzSMSMessage_WebpageLink_ServiceIndication.svg", Mini16x16 = "OzSMSMessage_WebpageLink_ServiceIndicationMini.png")]
    [OzA_NiceTypeName("Service Indication Information", ShortName = "Service Indication")]
    [OzA_FormHeader(DescriptionLabel = "Compose a service indication message.")]
    public sealed class OzSMSMessage_WebpageLink_ServiceIndication : OzSMSMessage_WebpageLink
    {
        public const string MessageType = "SMS:WAPPUSH";

        // Wap Push
        private const char AttributeStartTokenActionSignalNone = (char)05;
        /// <summary>
        /// Action tokens run from 0x05 to 0x09 in the order none, low, medium, high, delete.
        /// GetActionTokenChar picks one, and the None and Low values are also written near the
        /// start of the binary body.
        /// </summary>
        private const char AttributeStartTokenActionSignalLow = (char)06;
        private const char AttributeStartTokenActionSignalMedium = (char)07;
        private const char AttributeStartTokenActionSignalHigh = (char)08;
        private const char AttributeStartTokenActionSignalDelete = (char)09;

        /// <summary>
        /// High is the first enum member (value 0), so an instance whose SignalAction is never set
        /// encodes as signal-high.
        /// </summary>
        [DataMember]
        [OzA_Form("SignalAction", Label = "Signal action", Type = typeof(OzGPC_ComboBox_Enum<ServiceIndicationSignalAction>),
                  GroupBox = "Sms settings", TabPage = "General")]
        public ServiceIndicationSignalAction SignalAction { get; set; }

        /// <summary>
        /// Only the binary form reads Text; it is written between the two 0x01 characters that
        /// follow the action token.
        /// </summary>
        [DataMember]
        [OzA_Form("MessageText", Type = typeof(OzGPC_TextArea), InitParameters = new object[] { "messageText", "", "", 5, 25, 415, true }, Label = "Message text", GroupBox = "Sms settings", CSSStyle = "width: 100%", TabPage = "General", LabelPosition = OzA.LabelPosition.Above)]
        public string Text { get; set; }

        /// <summary>
        /// Service Loading returns SMS_WAPPUSH_SL instead, so this value is what tells the two link
        /// types apart.
        /// </summary>
        public override OzSMSMessageType.Name SMSMessageType
        {
            get
            {
                return OzSMSMessageType.Name.SMS_WAPPUSH;
            }
        }

        /// <summary>
        /// Fills the SI markup with WapUrl, the action string and the inherited MessageText, not
        /// Text. string.Format inserts the values exactly as they are.
        /// </summary>
        protected override string ConvertToMessageText()
        {
            return string.Format("<si><indication href=\"{0}\" action=\"{1}\">{2}</indication></si>", WapUrl,
                GetActionTokenString(), MessageText);
        }

        /// <summary>
        /// Declaration order fixes the numeric values (High = 0 through Delete = 4).
        /// GetActionTokenChar and GetActionTokenString switch on names, so reordering members
        /// changes only the default for an unset property.
        /// </summary>
        public enum ServiceIndicationSignalAction
        {
            [OzA_NiceTypeName("High")]
            High,
            [OzA_NiceTypeName("Medium")]
            Medium,
            [OzA_NiceTypeName("Low")]
            Low,
            [OzA_NiceTypeName("None")]
            None,
            [OzA_NiceTypeName("Delete")]
            Delete
        }

        /// <summary>
        /// Stores the result in MessageData as well as returning it. Every fixed character here is
        /// below 0x100, so each one stands for one byte of the payload.
        /// </summary>
        public override string EncodeMessageData()
        {
            this.MessageData = "\u00EA\u0006\u0001\u00AE" + this.GetSiWbXmlBytes();
            return MessageData;
        }

        /// <summary>
        /// Writes, in this order: four header characters, two SetTokenIndications results, the href
        /// token and remaining URL, the action token, 0x01, the inline Text, 0x01 and a final 0x01.
        /// </summary>
        private string GetSiWbXmlBytes()
        {
            // WBXML header 
            StringBuilder builder = new StringBuilder();
            // The header is 0x02, the value of AttributeStartTokenActionSignalNone (0x05), 0x6A
            // and 0x00. The Service Loading encoder writes 0x06 in the second position.
            builder.Append((char)0x02);
            builder.Append(AttributeStartTokenActionSignalNone);
            builder.Append((char)0x6A);
            builder.Append((char)0x00);
            // Both calls pass different flag pairs to SetTokenIndications, and their output comes
            // before the href token.
            builder.Append(SetTokenIndications(AttributeStartTokenActionSignalNone, false, true)); // 05

            builder.Append(SetTokenIndications(AttributeStartTokenActionSignalLow, true, true)); // 06

            Dictionary<string, char> prefixChar = new Dictionary<string, char>();
            prefixChar.Add("https://www.", (char)0x0F);
            prefixChar.Add("http://www.", (char)0x0D);
            prefixChar.Add("https://", (char)0x0E);
            prefixChar.Add("http://", (char)0x0C);

            string link = this.WapUrl;
            char hrefToken = (char)0x0B;
            string httpString = string.Empty;
            bool isHttpContained = false;
            // Only the comparison uses the lower-cased, invariant-culture copy with ordinal
            // matching. The substring written later comes from the original link, so the case
            // after the prefix is kept.
            foreach (string key in prefixChar.Keys)
            {
                httpString = key;
                if (link.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(key, StringComparison.Ordinal))
                {
                    hrefToken = prefixChar[key];
                    isHttpContained = true;
                    break;
                }
            }
            // The loop leaves httpString set to the last key it tried, so it is cleared here.
            // Otherwise a URL with no known prefix would lose its first seven characters. In that
            // case hrefToken stays 0x0B and the whole link is written.
            if (!isHttpContained)
            {
                httpString = string.Empty;
            }

            // Add Href
            builder.Append(hrefToken);
            builder.Append(WriteInlineString(link.Substring(httpString.Length, link.Length - httpString.Length)));

            // Add Action
            builder.Append(GetActionTokenChar());


            // Add Starting of Content
            builder.Append((char)0x01);

            // Add Content Data 
            builder.Append(WriteInlineString(this.Text));

            // Add Ending of Content
            builder.Append((char)0x01);

            // This second 0x01 follows the content's own ending character and is the last
            // character of the body.
            builder.Append((char)0x01);

            return builder.ToString();
        }

        /// <summary>
        /// Maps SignalAction to one of the 0x05–0x09 constants. A value outside the enum falls to
        /// the default and encodes like High.
        /// </summary>
        protected override char GetActionTokenChar()
        {
            switch (this.SignalAction)
            {

                case ServiceIndicationSignalAction.None:
                    return AttributeStartTokenActionSignalNone;
                case ServiceIndicationSignalAction.Low:
                    return AttributeStartTokenActionSignalLow;
                case ServiceIndicationSignalAction.Medium:
                    return AttributeStartTokenActionSignalMedium;
                case ServiceIndicationSignalAction.High:
                    return AttributeStartTokenActionSignalHigh;
                case ServiceIndicationSignalAction.Delete:
                    return AttributeStartTokenActionSignalDelete;
                default:
                    return AttributeStartTokenActionSignalHigh;
            }
        }

        /// <summary>
        /// Gives the text form of the same choice for ConvertToMessageText, with the same High
        /// fallback as GetActionTokenChar.
        /// </summary>
        protected override string GetActionTokenString()
        {
            switch (this.SignalAction)
            {

                case ServiceIndicationSignalAction.None:
                    return "signal-none";
                case ServiceIndicationSignalAction.Low:
                    return "signal-low";
                case ServiceIndicationSignalAction.Medium:
                    return "signal-medium";
                case ServiceIndicationSignalAction.High:
                    return "signal-high";
                case ServiceIndicationSignalAction.Delete:
                    return "signal-delete";
                default:
                    return "signal-high";
            }
        }
    }
    #endregion

    #region OzSMSMessage_WebpageLink_ServiceLoading
    /// <summary>
    /// Service Loading push message: only a URL and an action, with no user text.
    /// </summary>
    [DataContract(Name = "OzSMSMessage_WebpageLink_ServiceLoading", Namespace = "Ozeki")]
    [OzA_Icon("OzSMSMessage_WebpageLink_ServiceLoading.svg", Mini16x16 = "OzSMSMessage_WebpageLink_ServiceLoadingMini.png")]
    [OzA_NiceTypeName("Service Loading Information", ShortName = "Service Loading")]
    [OzA_FormHeader(DescriptionLabel = "Compose a service loading message.")]
    public sealed class OzSMSMessage_WebpageLink_ServiceLoading : OzSMSMessage_WebpageLink
    {
        // Wap Push SL
        private const char AttributeStartTokenSlHref = (char)08;
        /// <summary>
        /// Href start tokens: 0x08 when no known scheme prefix matched, then 0x09–0x0C for http,
        /// http+www, https and https+www, as the prefix table below assigns them.
        /// </summary>
        private const char AttributeStartTokenSlHrefHttp = (char)09;
        private const char AttributeStartTokenSlHrefHttpWww = (char)10;
        private const char AttributeStartTokenSlHrefHttps = (char)11;
        private const char AttributeStartTokenSlHrefHttpsWww = (char)12;

        /// <summary>
        /// An unset value is High because High = 0x00.
        /// </summary>
        [DataMember]
        [OzA_Form("SignalAction", Label = "Signal action", Type = typeof(OzGPC_ComboBox_Enum<ServiceLoadingSignalAction>),
        GroupBox = "Sms settings", TabPage = "General")]
        public ServiceLoadingSignalAction SignalAction { get; set; }

        /// <summary>
        /// These numeric values are not written to the payload; GetActionTokenChar maps Low, High
        /// and Cache to 0x05, 0x06 and 0x07.
        /// </summary>
        public enum ServiceLoadingSignalAction : byte
        {
            [OzA_NiceTypeName("High")]
            High = 0x00,
            [OzA_NiceTypeName("Low")]
            Low = 0x01,
            [OzA_NiceTypeName("Cache")]
            Cache = 0x02
        }

        public override OzSMSMessageType.Name SMSMessageType
        {
            get
            {
                return OzSMSMessageType.Name.SMS_WAPPUSH_SL;
            }
        }

        /// <summary>
        /// Produces a self-closing sl element, because this message type carries no text.
        /// </summary>
        protected override string ConvertToMessageText()
        {
            return string.Format("<sl href=\"{0}\" action=\"{1}\"/>", WapUrl,
                GetActionTokenString());
        }

        /// <summary>
        /// The four-character prefix differs from the Service Indication one in its first and last
        /// characters, and the body comes from GetSbWbXmlBytes.
        /// </summary>
        public override string EncodeMessageData()
        {
            this.MessageData = "\u00F8\u0006\u0001\u00B0" + this.GetSbWbXmlBytes();
            return MessageData;
        }

        /// <summary>
        /// Same steps as the Service Indication encoder, without the content block: header, one
        /// SetTokenIndications result, href token and URL remainder, action token, then 0x01.
        /// </summary>
        private string GetSbWbXmlBytes()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append((char)0x02);
            builder.Append((char)0x06);
            builder.Append((char)0x6A);
            builder.Append((char)0x00);
            // Unlike Service Indication, this makes a single SetTokenIndications call, with the
            // literal 0x05 and the flags true, false.
            builder.Append(SetTokenIndications((char)0x05, true, false)); // 05

            Dictionary<string, char> prefixChar = new Dictionary<string, char>();
            prefixChar.Add("https://www.", AttributeStartTokenSlHrefHttpsWww);
            prefixChar.Add("http://www.", AttributeStartTokenSlHrefHttpWww);
            prefixChar.Add("https://", AttributeStartTokenSlHrefHttps);
            prefixChar.Add("http://", AttributeStartTokenSlHrefHttp);

            string link = this.WapUrl;
            char hrefToken = AttributeStartTokenSlHref;
            string httpString = string.Empty;
            bool isHttpContained = false;
            foreach (string key in prefixChar.Keys)
            {
                httpString = key;
                if (link.ToLower(System.Globalization.CultureInfo.InvariantCulture).StartsWith(key, StringComparison.Ordinal))
                {
                    hrefToken = prefixChar[key];
                    isHttpContained = true;
                    break;
                }
            }
            if (!isHttpContained)
            {
                httpString = "";
            }


            // Add Href
            builder.Append(hrefToken);
            // With no prefix match, httpString is "" and hrefToken stays 0x08, so Substring(0,
            // Length) writes the full link.
            builder.Append(WriteInlineString(link.Substring(httpString.Length, link.Length - httpString.Length)));

            // Add Action
            builder.Append(GetActionTokenChar());


            // Add Starting of Content
            builder.Append((char)0x01);

            // The body ends after the single 0x01, with no content or second terminator.
            return builder.ToString();
        }

        /// <summary>
        /// The default case gives 0x06, the same token as High, for values outside the enum.
        /// </summary>
        protected override char GetActionTokenChar()
        {
            switch (this.SignalAction)
            {
                case ServiceLoadingSignalAction.Low:
                    return (char)0x05;
                case ServiceLoadingSignalAction.High:
                    return (char)0x06;
                case ServiceLoadingSignalAction.Cache:
                    return (char)0x07;
                default:
                    return (char)0x06;
            }
        }

        protected override string GetActionTokenString()
        {
            switch (this.SignalAction)
            {
                case ServiceLoadingSignalAction.Low:
                    return "signal-low";
                case ServiceLoadingSignalAction.High:
                    return "signal-high";
                case ServiceLoadingSignalAction.Cache:
                    return "signal-cache";
                default:
                    return "signal-high";
            }
        }
    }
    #endregion

    #region OzGPC_TypeSelector_SMSMessage_WebpageLink
    /// <summary>
    /// Offers the two link subtypes for composing, registering them before the base registration
    /// runs.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Compose messages with URLs which can simply be opened on a mobile phone.")]
    public class OzGPC_TypeSelector_SMSMessage_WebpageLink : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzSMSMessage_WebpageLink_ServiceIndication));
            RegisterChildEntityType(typeof(OzSMSMessage_WebpageLink_ServiceLoading));
            base.RegisterChildTypes();
        }
    }
    #endregion

    #region OzGPC_TypeSelector_SMSMessage
    /// <summary>
    /// Registers thirteen message types for the top-level selector, then calls the base
    /// registration.
    /// </summary>
    [OzA_FormHeader(DescriptionLabel = "Please select the message type you wish to compose.")]
    public class OzGPC_TypeSelector_SMSMessage : OzTypeSelectorWithIcon
    {
        protected override void RegisterChildTypes()
        {
            RegisterChildEntityType(typeof(OzSMSMessage_TextMessage));
            RegisterChildEntityType(typeof(OzSMSMessage_MultimediaMessage));
            RegisterChildEntityType(typeof(OzSMSMessage_BarcodeMessage));
            RegisterChildEntityType(typeof(OzSMSMessage_CalendarEntry));
            RegisterChildEntityType(typeof(OzSMSMessage_BusinessCard));
            RegisterChildEntityType(typeof(OzSMSMessage_WebpageLink));
            RegisterChildEntityType(typeof(OzSMSMessage_WebpageBookmark));
            RegisterChildEntityType(typeof(OzSMSMessage_IndicationMessages));
            RegisterChildEntityType(typeof(OzSMSMessage_WAP_BrowserSettings));
            RegisterChildEntityType(typeof(OzSMSMessage_WAP_OTA_SyncML_Settings));
            RegisterChildEntityType(typeof(OzSMSMessage_OMA_OTA_Settings));
            RegisterChildEntityType(typeof(OzSMSMessage_BinaryXML));
            RegisterChildEntityType(typeof(OzSMSMessage_VoIP));

            base.RegisterChildTypes();
        }
    }
    #endregion

    #region OzConf_Charset
    /// <summary>
    /// The KnownType attributes let DataContract serialization accept the two listed subclasses
    /// wherever OzConf_Charset is declared.
    /// </summary>
    [DataContract(Name = "OzConf_Charset", Namespace = "Ozeki")]
    [OzA_Form("Character set", TabPage = "Advanced", Type = typeof(OzGPC_PartialFormConfig))]
    [KnownType(typeof(OzConf_SmppSrvCharset))]
    [KnownType(typeof(OzConf_SmppClientCharset))]
    public class OzConf_Charset
    {
        [OzA_Form("Charset", CSSStyle = "width: 150px;", Type = typeof(OzGPC_ComboBox_Enum<GsmPreferedCharset>), Label = "Charset", GroupBox = "Character encoding", Popup = "(Preferred SMS charset for this connection)", Description = "SMS text messages passing through this connection need to be converted to an SMS compatible character set. Please select your prefered character set and the character encoding policy.", GroupBoxHidden = true)]
        public GsmPreferedCharset BaseCharacterSet
        {
            // BaseCharacterSet is not a DataMember; it is a numeric view of CharacterSet. For
            // example, choosing GSM_7bit (1) stores the CharsetType whose value is 1. A stored
            // value outside 1 and 2 reads back as an unnamed GsmPreferedCharset value.
            get { return (GsmPreferedCharset)(this.CharacterSet); }
            set { this.CharacterSet = (OzSMSA_Charset.CharsetType)value; }
        }

        [DataMember] public OzSMSA_Charset.CharsetType CharacterSet { get; set; }


        /// <summary>
        /// The values 2 and 1 must match the numbers of the corresponding CharsetType members,
        /// because the property converts between them by casting.
        /// </summary>
        public enum GsmPreferedCharset : byte
        {
            [OzA_NiceTypeName("UCS-2")]
            GSM_UCS2_16bit = 2,
            [OzA_NiceTypeName("GSM 7-bit")]
            GSM_7bit = 1
        }

        [DataMember]
        [OzA_Form("Policy", CSSStyle = "width: 150px;", Type = typeof(OzGPC_ComboBox_Enum<OzSMSCharsetEncodingPolicy.Name>), Label = "Policy", GroupBox = "Character encoding", Popup = "<B>Best match:</B> Convert to selected character set if lossless conversion is possible. (Character substitutions are not allowed.)<BR><BR><B>Transform:</B> Convert to preferred character set if possible. (Character substitutions are allowed.)<BR><BR><B>Enforce:</B> Always use the preferred charset. (Character substitutions and character losses are allowed.)")]
        public OzSMSCharsetEncodingPolicy.Name Policy { get; set; }

        /// <summary>
        /// DataContract deserialization does not run constructors, so this BestMatch default only
        /// covers objects created in code. A deserialized object without Policy data keeps the
        /// enum's zero value.
        /// </summary>
        public OzConf_Charset()
        {
            this.Policy = OzSMSCharsetEncodingPolicy.Name.BestMatch;
        }
    }
    #endregion
}
