/*
 * Data-contract message naming a conversation to be cleared, sent from the local user to a friend,
 * with the connection ID, address and station of both ends. Its Command is a fixed ID. The
 * constructor fills every field from the two friend objects, except the sending station, which
 * comes from the local computer.
 */
using System.Runtime.Serialization;

namespace Ozeki {
    /// <summary>
    /// Child of <see cref="OzPDU_U2U"/>.
    /// </summary>
    [OzA_NiceTypeName("OzPDU_U2U_Conversation_Clear")]
    [DataContract(Name = "OzPDU_U2U_Conversation_Clear", Namespace = "Ozeki")]
    [KnownType(typeof(OzMessage))]
    
    public class OzPDU_U2U_Conversation_Clear : OzPDU_U2U {
        public const string CommandID = "f0b35322-297d-4325-b9db-03f98890b10b";
        [DataMember]
        public string ConversationID;
        [DataMember]
        public string FromConnection;
        [DataMember]
        public string FromStation;
        [DataMember]
        public string FromAddress;
        [DataMember]
        public string ToConnection;
        [DataMember]
        public string ToStation;
        [DataMember]
        public string ToAddress;
        [DataMember]
        public override string Command { get { return CommandID; } }
        public OzPDU_U2U_Conversation_Clear() { }
        /// <summary>
        /// The sender's station is read from OzFeatureMyComputer.StationID, not from mySelf. The
        /// recipient's station comes from f.
        /// </summary>
        public OzPDU_U2U_Conversation_Clear(string conversationID, OzFriend mySelf, OzFriend f) {
            ConversationID = conversationID;
            FromConnection = mySelf.ConnectionID;
            FromAddress = mySelf.Address;
            FromStation = OzFeatureMyComputer.StationID;
            ToConnection = f.ConnectionID;
            ToAddress = f.Address;
            ToStation = f.StationID;
        }
    }
}
