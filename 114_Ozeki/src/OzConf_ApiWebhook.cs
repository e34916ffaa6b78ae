/*
 * Holds the settings for one outgoing webhook: a target URL, a text list of subscribed event
 * names, and a signing secret, each exposed as a serialized data member with form and validation
 * metadata. A new instance starts with an empty URL, both listed event names subscribed, and a
 * generated secret. GetEventList turns the stored event text into separate names.
 */
using System.Runtime.Serialization;

#pragma warning disable 1591

namespace Ozeki
{
    using LabelPositionEnum = OzA.LabelPosition;

    [DataContract(Name = "OzConf_ApiWebhook", Namespace = "Ozeki")]
    public class OzConf_ApiWebhook : OzManagedItem
    {
        public const string ID_PREFIX = "wh_";
        public const string SECRET_PREFIX = "whsec_";

        #region webhook settings
        [DataMember]
        [
        OzA_Validator(typeof(OzValidator_HttpURL)),
        OzA_Form("Url",
                Label = "Webhook URL",
                LabelPosition = LabelPositionEnum.Above,
                Description = "Target HTTPS endpoint URL for webhook event notifications.",
                TabPage = "General",
                GroupBox = "Webhook settings",
                Type = typeof(OzGPC_TextArea),
                InitParameters = new object[] { "", "", "", 2, 35 },
                CSSStyle = "width:100%;"
            )
        ]
        public string Url { get; set; }

        [DataMember]
        [
        OzA_Validator(typeof(OzValidator_NotEmpty)),
        OzA_Form("Events",
                Label = "Events",
                LabelPosition = LabelPositionEnum.Above,
                Description = "Subscribed webhook event types separated by comma, semicolon, or newline.",
                Popup = "Available events:\n• message.received\n• message.status.updated",
                TabPage = "General",
                GroupBox = "Webhook settings",
                Type = typeof(OzGPC_TextArea),
                InitParameters = new object[] { "", "", "", 2, 35 },
                CSSStyle = "width:100%;"
            )
        ]
        public string Events { get; set; }

        [DataMember]
        [
        OzA_Form("Secret",
                Label = "Signing secret",
                LabelPosition = LabelPositionEnum.Above,
                Description = "Shared signing secret used for HMAC-SHA256 signature verification.",
                TabPage = "General",
                GroupBox = "Webhook settings",
                Type = typeof(OzGPC_TextArea),
                InitParameters = new object[] { "", "", "", 2, 35 },
                CSSStyle = "width:100%;"
            )
        ]
        public string Secret { get; set; }
        #endregion

        /// <summary>
        /// Defaults apply only to new instances; values set later through the form or properties
        /// replace them.
        /// </summary>
        public OzConf_ApiWebhook()
        {
            Url = string.Empty;
            Events = "message.received, message.status.updated";
            // The secret is the prefix followed by a string from CyneTraStrings.RandomString, so
            // each freshly built instance gets its own generated value.
            Secret = SECRET_PREFIX + CyneTraStrings.RandomString(32, false);
        }

        private static readonly char[] EventSeparators = { ',', ';', '\r', '\n' };

        public System.Collections.Generic.IReadOnlyList<string> GetEventList()
        {
            // Null, empty or whitespace-only text gives an empty list, never null, before any
            // split is tried.
            if (string.IsNullOrWhiteSpace(Events))
            {
                return System.Array.Empty<string>();
            }
            // The default text "message.received, message.status.updated" splits on the comma into
            // "message.received" and " message.status.updated", and TrimEntries strips the space.
            // "a;;b\r\n" gives just "a" and "b", because RemoveEmptyEntries drops the blanks
            // between separators.
            return Events.Split(EventSeparators, System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries);
        }
    }
}
