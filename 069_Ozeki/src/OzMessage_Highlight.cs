using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// This message inherits from |OzMessage|, but it indicates that this message must be highlighted,
    /// coloured differently, or be displayed in a different color or font. All the the users of a conversation
    /// must adjust the message as soon as they receive this event. This message inherits the
    /// ConversationStationID, so by just adding |OzMessage_Highlight| we were able to include all the information needed
    /// to notify ALL the conversation stations.
    /// </summary>
    [DataContract(Name = "OzMessage_Highlight", Namespace = "Ozeki")]
    public class OzMessage_Highlight : OzMessage {
        /// <summary> Datetime when the message was highlighted. </summary>
        [DataMember]
        public DateTime HighlightDate { get; set; }

        /// <summary> Name@Domain@Station who highlighted the message. </summary>
        [DataMember]
        public string Sender { get; set; }

        /// <summary> Type of highlight. </summary>
        [DataMember]
        public OzChatMessageHighlightType Type { get; set; }
    }
}
