/*
 * Serializable PDU that shares a conversation's per-participant keys, each held as text in the
 * form "participant ID;encrypted key". It is built from an OzConversation and can be turned back
 * into a participant list or an ID-to-key map.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Namespace = "Ozeki", Name = "OzPDU_U2U_Conversation_Keys")]
    [KnownType(typeof(OzMessage))]
    [OzA_NiceTypeName("OzPDU_U2U_Conversation_Keys")]
    public class OzPDU_U2U_Conversation_Keys : OzPDU_U2U
    {

        public const string CommandID = "cfbb0ee7-b125-4396-9e45-c2a56de6e66c";
        [DataMember]
        public override string Command { get { return CommandID; } }

        [DataMember]
        public string ConversationID;

        [DataMember]
        public string[] ParticipantKeys;

        public OzPDU_U2U_Conversation_Keys() : base()
        {
        }

        /// <summary>
        /// ParticipantKeys comes from KeyPerParticipantArray, in the format that the two methods
        /// below parse.
        /// </summary>
        public OzPDU_U2U_Conversation_Keys(OzConversation conv) : base()
        {
            ConversationID = conv.ID;

            ParticipantKeys = conv.KeyPerParticipantArray();
        }

        /// <summary>
        /// Returns null when no keys were received; each entry must contain ";", otherwise
        /// Substring gets index -1 and throws.
        /// </summary>
        public List<OzFriend> ToParticipants()
        {
            if (ParticipantKeys == null)
                return null;

            var friends = new List<OzFriend>(ParticipantKeys.Length);

            foreach (var participantKey in ParticipantKeys)
            {
                // Participant key: {Connection}@{Domain}@{Station};{EncryptedKey}

                var colonIndex = participantKey.LastIndexOf(";");
                // LastIndexOf splits at the final ";", so "u@d@s;k" gives the ID "u@d@s".
                var participantID = participantKey.Substring(0, colonIndex);

                var friend = OzFriend.CreateFromID(participantID);
                friends.Add(friend);
            }

            return friends;
        }

        public Dictionary<string, string> ToEncryptedKeys()
        {
            if (ParticipantKeys == null)
                return null;

            var encryptedKeys = new Dictionary<string, string>();

            foreach (var participantKey in ParticipantKeys)
            {
                // Participant key: {Connection}@{Domain}@{Station};{EncryptedKey}

                var colonIndex = participantKey.LastIndexOf(";");

                var participantID = participantKey.Substring(0, colonIndex);
                // Example: "u@d@s;k1" maps "u@d@s" to "k1"; an entry ending in ";" maps to an
                // empty key.
                var encryptedKey = participantKey.Substring(colonIndex + 1);
                // Dictionary.Add throws if two entries share the same participant ID.
                encryptedKeys.Add(participantID, encryptedKey);
            }

            return encryptedKeys;
        }
    }
}
