/*
 * Sends chat messages over a network where each conversation is carried by a relay station chosen
 * by DNS. SendMessage first runs the classic base send. It then encrypts a stripped copy of the
 * message with the conversation's keys and sends it to the relay registered for the conversation's
 * domain. The three sendPDU overloads reduce to a single call that forwards the PDU to the
 * conversation host relay by conversation ID.
 */
namespace Ozeki
{
    using System.Runtime.Serialization;
    
    [DataContract(Name = "OzChatNetworkClassicCenteralized", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Chat network", ShortName = "Network")]
    public class OzChatNetworkClassicCenteralized : OzChatNetworkClassic
    {
        #region Send message

        public override void SendMessage(OzChatAccount user, OzFriend friend, OzMessage msg)
        {
            base.SendMessage(user, friend, msg);
            // The conversation ID is built from the sending account, turned into a friend, and the
            // recipient, and is then looked up in the local conversation manager.
            string conversationID = OzConversation.CreateID(user.ToFriend(), friend);
            OzConversation conv = OzConversationManagerLocal.Instance[conversationID];
            if (!participantsHaveKeys(conv))
                base.SendMessage(user, friend, msg);
            SendMessageToConversationHostRelay(conv, msg);
        }

        /// <summary>
        /// Returns false as soon as one participant has an empty RSA key both on the participant
        /// object and on the client's friend record, which is found or created through the friend
        /// manager. A key on either one is enough, and an empty participant list yields true.
        /// </summary>
        private bool participantsHaveKeys(OzConversation conv)
        {
            foreach (OzFriend participant  in conv.Participants)
            {
                if (string.IsNullOrEmpty(participant.RSAPublicKey) &&
                    string.IsNullOrEmpty(OzFriendManagerOfClient.Instance.FindOrCreateFriend(participant).RSAPublicKey))
                    return false;
            }
            return true;
        }

        private void SendMessageToConversationHostRelay(OzConversation conv, OzMessage msg)
        {
            // The keys are pushed to the relay before the text and tags below are encrypted with
            // this same conversation.
            OzChatClient.Instance.UpdateConversationKeysOnRelay(conv);
            if (msg.IsSystemMessage())
            {
                OzMessageSystem system = OzMessageSystem.Decode(msg);
                // For a file message the upload runs first and rewrites msg.Text, so the text
                // encrypted next is the re-encoded system message.
                if (system.Command == "FILE_MESSAGE")
                    updloadFileMessage(conv, msg, system);
            }
            string encText = conv.Encrypt(msg.Text);
            // The tags are serialized to JSON and encrypted, and they travel as one TagsEncrypted
            // tag.
            string tagscoded = OzSerialize.SerializeJsonToString(msg.Tags);
            string tagsenc = conv.Encrypt(tagscoded);
            // The relay copy is forked and stripped of reports, tags and delivery history. Only
            // the encrypted text, the encrypted tags and the readable Conversation ID go out.
            OzMessage relaymsg = msg.Fork();
            relaymsg.ClearReports();
            relaymsg.ClearTags();
            relaymsg.ClearDeliveryHistory();
            relaymsg.Text = encText;
            relaymsg.Tags.AddTag("TagsEncrypted", tagsenc);
            relaymsg.Tags.AddTag("Conversation", conv.ID);
            OzPDU_U2U_ChatMessage pdy = new OzPDU_U2U_ChatMessage(relaymsg);
            string fromentity = "ChatClient@localhost@" + OzFeatureMyComputer.StationID;
            OzChatDNSRecord rec = OzChatDNSClient.Instance.LookupDNSRecord(conv.Domain, true);
            // With no DNS record for the domain, nothing is sent to the relay, although the key
            // update above has already run.
            if (rec == null)
                return ;
            string toEntity = "RelayController@localhost@" + rec.RelayStationID;
            OzChatClient.Instance.MasterSendMessage(OzChatClient.Instance.LogSource, rec.RelayPublicKey, fromentity, toEntity, pdy);
        }

        /// <summary>
        /// Builds an upload request from the master version, the message and the system message,
        /// and uploads it to the conversation's domain. It then writes the system message's
        /// encoding back into msg.Text.
        /// </summary>
        private void updloadFileMessage(OzConversation conv, OzMessage msg, OzMessageSystem sysmsg)
        {
            OzUploadRequest req = new OzUploadRequest(OzFeatureMyComputer.MasterVersion, msg, sysmsg);
            string errmsg;
            OzP2P_FileUploadClient.Instance.UploadFile_v10_3_123(conv.Domain, msg, req, out errmsg);
            msg.Text = sysmsg.Encode();
        }

        #endregion

        #region overrides

        #region send pdu

        protected override void sendPDU(OzChatAccount account, OzMessage message, OzPDU_U2U pdu)
        {
            string conversationID = OzConversation.CreateID(message);
            sendPDUCenteralized(conversationID, pdu);
        }

        protected override void sendPDU(OzChatAccount account, string conversationID, OzMessage message, OzPDU_U2U pdu)
        {
            sendPDUCenteralized(conversationID, pdu);
        }


        protected override void sendPDU(OzChatAccount account, string conversationID, OzFriend friend, OzPDU_U2U pdu)
        {
            sendPDUCenteralized(conversationID, pdu);
        }

        /// <summary>
        /// The account, message and friend arguments of the overloads are not used here. Only the
        /// conversation ID and the PDU reach the relay call.
        /// </summary>
        private void sendPDUCenteralized(string conversationID, OzPDU_U2U pdu)
        {
            OzChatClient.Instance.SendPDUToConversationHostRelay(conversationID, pdu);
        }

        #endregion

        #endregion
    }
}
