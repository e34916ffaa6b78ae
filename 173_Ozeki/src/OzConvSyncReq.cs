using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A conversation synchronization request a station posts (JSON envelope) to the relay's
    /// /convsync endpoint. ID names the kind of request; the relay answers each with an
    /// OzConvSyncResp.
    /// </summary>
    [DataContract(Name = "OzConvSyncReq", Namespace = "Ozeki")]
    public class OzConvSyncReq
    {
        public virtual string ID
        {
            get { return ""; }
        }
    }

    /// <summary>
    /// The relay's answer to an OzConvSyncReq; the relay signs it with its station ID.
    /// </summary>
    [DataContract(Name = "OzConvSyncResp", Namespace = "Ozeki")]
    public class OzConvSyncResp
    {
        [DataMember]
        public string FromRealyStationID;
    }

    /// <summary>
    /// The last positions of the given conversations.
    /// </summary>
    [DataContract(Name = "OzConvSyncReq_GetPositions_Req", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetPositions_Req : OzConvSyncReq
    {
        public const string RequestID = "e667a098-756f-47ae-9743-efdf41f66ebd";

        [DataMember]
        public string[] ConversationIDs = new string[0];

        public override string ID
        {
            get { return RequestID; }
        }
    }

    [DataContract(Name = "OzConvSyncReq_GetPositions_Resp", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetPositions_Resp : OzConvSyncResp
    {
        [DataMember]
        public Dictionary<string, int> Positions;

        public OzConvSyncReq_GetPositions_Resp(Dictionary<string, int> positions)
        {
            Positions = positions;
        }
    }

    /// <summary>
    /// The messages of a conversation after a position.
    /// </summary>
    [DataContract(Name = "OzConvSyncReq_GetConversation_Req", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetConversation_Req : OzConvSyncReq
    {
        public const string RequestID = "d47ce497-92dc-4170-88a9-ec0f7808c444";

        [DataMember]
        public string ConversationID;

        [DataMember]
        public int FromPosition;

        public override string ID
        {
            get { return RequestID; }
        }
    }

    [DataContract(Name = "OzConvSyncReq_GetConversation_Resp", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetConversation_Resp : OzConvSyncResp
    {
        [DataMember]
        public OzMessage[] Messages;

        public OzConvSyncReq_GetConversation_Resp(OzMessage[] messages)
        {
            Messages = messages;
        }
    }

    /// <summary>
    /// The conversations a user takes part in, with their last positions.
    /// </summary>
    [DataContract(Name = "OzConvSyncReq_GetConversationsOf_Req", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetConversationsOf_Req : OzConvSyncReq
    {
        public const string RequestID = "336fefad-7811-4164-a3c9-314d9580dbce";

        [DataMember]
        public string UsernameAtDomain;

        public override string ID
        {
            get { return RequestID; }
        }
    }

    [DataContract(Name = "OzConvSyncReq_GetConversationsOf_Resp", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetConversationsOf_Resp : OzConvSyncResp
    {
        [DataMember]
        public Dictionary<string, int> Positions;

        public OzConvSyncReq_GetConversationsOf_Resp(Dictionary<string, int> positions)
        {
            Positions = positions;
        }
    }

    /// <summary>
    /// The keys of a conversation, one per participant.
    /// </summary>
    [DataContract(Name = "OzConvSyncReq_GetConversationKeys_Req", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetConversationKeys_Req : OzConvSyncReq
    {
        public const string RequestID = "b199b4d3-1ecf-40c9-8bfa-40b9af92ab23";

        [DataMember]
        public string ConversationID;

        public override string ID
        {
            get { return RequestID; }
        }
    }

    [DataContract(Name = "OzConvSyncReq_GetConversationKeys_Resp", Namespace = "Ozeki")]
    public class OzConvSyncReq_GetConversationKeys_Resp : OzConvSyncResp
    {
        [DataMember]
        public string ConversationID;

        [DataMember]
        public string[] ParticipantKeys;

        public OzConvSyncReq_GetConversationKeys_Resp(string conversationID, string[] participantKeys)
        {
            ConversationID = conversationID;
            ParticipantKeys = participantKeys;
        }
    }
}
