/*
 * Routes outgoing chat traffic through the relay that hosts the conversation, with message text
 * and tags encrypted by the conversation. SendMessage first sends through the base network, and
 * sends a second time when a participant has no RSA key. It then always builds an encrypted copy
 * and sends it to the relay found through a DNS lookup of the conversation's domain. Every sendPDU
 * overload ignores the account and friend and routes by conversation ID only.
 */
using System.Runtime.Serialization;
using Ozeki.Common;
using Ozeki.Ext.P2P.Ozeki;
using Ozeki.Ext.P2P.Ozeki.Friends;
using Ozeki.Gui;
using Ozeki.Libs.Dialog;
using Ozeki.Ext.P2P.OnvifServer.Source.Api;
using P2P = Ozeki.Ext.P2P;

namespace Ozeki
{
    [DataContractAttribute(Name = "OzChatNetworkClassicCenteralized", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Chat network", ShortName="Network")]
    public class OzChatNetworkClassicCenteralized : OzChatNetworkClassic
    {
        public override void SendMessage(OzChatAccount user, OzFriend friend, OzMessage msg)
        {
            base.SendMessage(user, friend, msg);

            string convID = OzConversation.CreateID(new OzFriend[] { user.ToFriend(), friend });
            OzConversation conv = OzConversationManagerLocal.Instance[convID];

            // This second base send is in addition to the one above, so the base path runs twice
            // for such conversations.
            if (!participantsHaveKeys(conv))
            {
                base.SendMessage(user, friend, msg);
            }

            SendMessageToConversationHostRelay(conv, msg);
        }

        /// <summary>
        /// A participant without a key is looked up again through OzFriendManagerOfClient before
        /// the check fails. An empty participant list yields true.
        /// </summary>
        bool participantsHaveKeys(OzConversation conv)
        {
            foreach (var f in conv.Participants)
            {
                if (string.IsNullOrEmpty(f.RSAPublicKey))
                {
                    var tmp = OzFriendManagerOfClient.Instance.FindOrCreateFriend(f);
                    if (string.IsNullOrEmpty(tmp.RSAPublicKey))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Keys are pushed to the relay first. File messages are uploaded, and their text
        /// rewritten, before encryption, so the encrypted text holds the re-encoded system message.
        /// </summary>
        void SendMessageToConversationHostRelay(OzConversation conv, OzMessage msg)
        {
            OzChatClient.Instance.UpdateConversationKeysOnRelay(conv);

            if(msg.IsSystemMessage())
            {
                var sys        = OzMessageSystem.Decode(msg);
                if (sys.Command=="FILE_MESSAGE"){
                    updloadFileMessage(conv, msg, sys);
                }
            }
           
            string encMsg   = conv.Encrypt(msg.Text);
            string tagsJson = OzSerialize.SerializeJsonToString(msg.Tags, null);
            string encJson  = conv.Encrypt(tagsJson);

            // The fork drops reports, tags and delivery history. The original tags travel only in
            // encrypted form under "TagsEncrypted", while the conversation ID stays readable.
            OzMessage msg2 = msg.Fork();
            msg2.ClearReports();
            msg2.ClearTags();
            msg2.ClearDeliveryHistory();
            msg2.Text = encMsg;
            msg2.Tags.AddTag("TagsEncrypted", encJson);
            msg2.Tags.AddTag("Conversation", conv.ID);

            OzPDU_U2U_ChatMessage pdu = new OzPDU_U2U_ChatMessage(msg2);

            string localst  = "ChatClient@localhost@" + OzFeatureMyComputer.StationID;
            OzChatDNSRecord rec = OzChatDNSClient.Instance.LookupDNSRecord(conv.Domain, true);
            // With no DNS record for the domain, the relay copy is not sent.
            if(rec==null)
                return;
            string relayst = "RelayController@localhost@"+rec.RelayStationID;
            OzChatClient.Instance.MasterSendMessage(OzChatClient.Instance.LogSource, rec.RelayPublicKey, localst, relayst, pdu);
        }

        /// <summary>
        /// Uploads the file for the conversation's domain. It then replaces the message text with
        /// sysmsg re-encoded after the upload call.
        /// </summary>
        void updloadFileMessage(OzConversation conv, OzMessage msg, OzMessageSystem sysmsg)
        {
            OzUploadRequest req = new OzUploadRequest(OzFeatureMyComputer.MasterVersion, msg, sysmsg);
            string receipt;
            OzP2P_FileUploadClient.Instance.UploadFile_v10_3_123(conv.Domain, msg, req, out receipt);
            msg.Text = sysmsg.Encode();
        }

        /// <summary>
        /// The conversation ID is derived from the message itself.
        /// </summary>
        protected override void sendPDU(OzChatAccount account, OzMessage message, OzPDU_U2U pdu)
        {
            string convId = OzConversation.CreateID(message);
            sendPDUCenteralized(convId, pdu);
        }

        protected override void sendPDU(OzChatAccount account, string conversationID, OzMessage message, OzPDU_U2U pdu)
        {
            sendPDUCenteralized(conversationID, pdu);
        }

        protected override void sendPDU(OzChatAccount account, string conversationID, OzFriend friend, OzPDU_U2U pdu)
        {
            sendPDUCenteralized(conversationID, pdu);
        }

        void sendPDUCenteralized(string conversationID, OzPDU_U2U pdu)
        {
            OzChatClient.Instance.SendPDUToConversationHostRelay(conversationID, pdu);
        }
    }
}
