using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// This message inherits from |OzMessage|, but it indicates that this message must be modified
    /// by extending the PlainMessage at its end. All the the users of a conversation
    /// must adjust the message as soon as they receive this event. This message inherits the
    /// ConversationStationID, so by just adding |OzMessage_Modify|
    /// we were able to include all the information needed to notify ALL the conversation stations.
    /// </summary>
    [DataContract(Name = "OzMessage_Modify", Namespace = "Ozeki")]
    public class OzMessage_Modify : OzMessage {
        /// <summary>If this message was modified, the modified time is also stored. </summary>
        [DataMember]
        public DateTime ModifyDate { get; set; }
    }
}
