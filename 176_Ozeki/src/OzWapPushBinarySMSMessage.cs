using System;
using System.Text;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Base class for all WapPush messages.
    /// </summary>
    [DataContract(Name = "OzWapPushBinarySMSMessage", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Wap push SMS")]
    [KnownType(typeof(OzSMSMessage_OMA_OTA_Settings))]
    [KnownType(typeof(OzSMSMessage_Settings_GPRS))]
    [KnownType(typeof(OzSMSMessage_Settings_GSM_CSD))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GPRS))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GSM_CSD))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GSM_SMS))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_GSM_USSD))]
    [KnownType(typeof(OzSMSMessage_WAP_BrowserSettings_IS136_CSD))]
    [KnownType(typeof(OzSMSMessage_WAP_OTA_SyncML_Settings))]
    [KnownType(typeof(OzSMSMessage_WebpageBookmark))]
    [KnownType(typeof(OzSMSMessage_WebpageLink))]
    [KnownType(typeof(OzSMSMessage_WebpageLink_ServiceIndication))]
    [KnownType(typeof(OzSMSMessage_WebpageLink_ServiceLoading))]
    public class OzWapPushBinarySMSMessage : OzSMSMessage_Binary
    {
        /// <summary>
        /// Terminates inline strings and is the default action token when a derived class gives
        /// none.
        /// </summary>
        protected const char NullChar = '\0';

        #region Constants
        protected const char Version1_1 = '\x01';
        protected const char Version1_2 = '\x02';
        /// <summary>
        /// A single character holding the charset value written for UTF-8 in the encoded document.
        /// </summary>
        protected const char CharsetUtf8 = 'j';

        protected const char TagtokenSi = '\x05';
		protected const char TagtokenIndication = '\x06';
		protected const char TagtokenInfo = '\x07';
		protected const char TagtokenItem = '\x08';

		protected const char TagtokenEnd = '\x01';

		protected const char TokenInlineStringFollows = '\x03';
		/// <summary>
		/// Character above 0x7F; written through a char, it keeps this full value only if the later
		/// byte conversion maps chars one to one.
		/// </summary>
		protected const char TokenOpaquedataFollows = '\xC3';

		protected const char AttributeStartTokenCreated = '\x0A';
		protected const char AttributeStartTokenHref = '\x0B';
		protected const char AttributeStartTokenHrefHttp = '\x0C';
		protected const char AttributeStartTokenHrefHttpWww = '\x0D';
		protected const char AttributeStartTokenHrefHttps = '\x0E';
		protected const char AttributeStartTokenHrefHttpsWww = '\x0F';
		protected const char AttributeStartTokenSiExpires = '\x10';
		protected const char AttributeStartTokenSiId = '\x11';
		protected const char AttributeStartTokenClass = '\x12';

		protected const char DocumentDtdServiceIndication = '\x05';
		protected const char DocumentDtdServiceLoading = '\x06';

        /// <summary>
        /// The source and destination ports placed in the application port header that marks the
        /// message as WAP push.
        /// </summary>
        public const int WdpSourcePortWapPush = 9200;
        public const int WdpDestinationPortWapPush = 2948;
        #endregion

        /// <summary>
        /// The content type of the wap push message
        /// </summary>
        protected string ContentType { get; set; }

        /// <summary>
        /// Class constructor that adds application port 9200
        /// </summary>
        public OzWapPushBinarySMSMessage()
        {
            // Every WAP push message and subclass carries this port header from construction.
            this.UdhElements.Add(new OzUDHE_ApplicationPort(WdpSourcePortWapPush, WdpDestinationPortWapPush));
        }

        /// <summary>
        /// Get the token string of the action
        /// </summary>
        /// <returns>The token string for the action that is overridden in the derived wap message classes</returns>
        protected virtual string GetActionTokenString()
        {
            return String.Empty;
        }


        /// <summary>
        /// Get the action token character
        /// </summary>
        /// <returns>The action token character that is overridden in the derived wap message classes</returns>
        protected virtual char GetActionTokenChar()
        {
            return NullChar;
        }

        /// <summary>
        /// Writes an inline string to the message
        /// </summary>
        /// <param name="text">The text to append</param>
        /// <returns>A string including the input text followed by a character indicating that the text follows</returns>
		protected string WriteInlineString(string text)
		{
			// Stream encoding
			StringBuilder result = new StringBuilder();

			// Stream encoding
			result.Append(TokenInlineStringFollows);
			// Text is appended as is, so a null character inside it would end the inline string
			// early.
			result.Append(text);
			result.Append(NullChar);
			return result.ToString();
		}

        /// <summary>
        /// Set the token indications - content or attribut available
        /// </summary>
        /// <param name="token">The input token</param>
        /// <param name="hasAttributes">True if the wap message has attributes</param>
        /// <param name="hasContent">True if the wap message has content</param>
        /// <returns>The message type character</returns>
        protected char SetTokenIndications(char token, bool hasAttributes, bool hasContent)
        {
            if (hasAttributes)
            {
                // Bit 0x80 marks a tag that has attributes and 0x40 one that has content; for
                // example 0x05 with both becomes 0xC5.
                token = (char)(token | 0x80);
            }
            
            if (hasContent)
            {
                token = (char)(token | 0x40);
            }

            return token;
        }
    }
}
