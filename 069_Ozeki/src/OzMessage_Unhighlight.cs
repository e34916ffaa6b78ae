using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// This message inherits from |OzMessage|, but it indicates that the highlight of this message must be removed.
    /// All the the users of a conversation
    /// must adjust the message as soon as they receive this event. This message inherits the
    /// ConversationStationID, so by just adding |OzMessage_Unhighlight| we were able to include all the information needed
    /// to notify ALL the conversation stations.
    /// </summary>
    [DataContract(Name = "OzMessage_Unhighlight", Namespace = "Ozeki")]
    public class OzMessage_Unhighlight : OzMessage {
        /// <summary> Original PlainMessage property will be empty and MessageID will be the
        /// ID of the message that must be unhighlighted. </summary>
        [DataMember]
        public DateTime UnhighlightDate { get; set; }
    }
}
