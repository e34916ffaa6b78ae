using System;
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// This message inherits from |OzMessage|, but it indicates that this message must be deleted.
    /// All the the users of a conversation must delete the message as soon as they receive it.
    /// This message inherits the ConversationStationID, so by just adding |OzMessage_Delete|
    /// we were able to include all the information needed to notify ALL the conversation stations.
    /// </summary>
    [DataContract(Name = "OzMessage_Delete", Namespace = "Ozeki")]
    public class OzMessage_Delete : OzMessage {
        /// <summary> Original PlainMessage property will be empty and MessageID will be the
        /// ID of the message that must be deleted. </summary>
        [DataMember]
        public DateTime DeleteDate { get; set; }
    }
}
