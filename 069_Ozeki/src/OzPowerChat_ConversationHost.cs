/*
 * Makes a connection act as a chat conversation host. It registers message interceptors on C.Msg
 * when the owner is set and marks the account power's chat account as conversation host on Start.
 * Outgoing messages to a connection are handed straight to that connection's chat account when
 * they carry a Conversation tag or match a local conversation of sender and recipient.
 * Submit-accepted events become a pending delivery report for the account, and delivered events
 * become a view report on the conversation named by the Conversation tag.
 */
using Ozeki;
using System.Collections.Generic;

namespace Ozeki
{
    using System.Runtime.Serialization;
    using System;
    using Ozeki.Libs.MagicTcp;
    
    [OzA_NiceTypeName("Chat conversation host")]
    [OzA_Icon("MessageSettings_top_menu.svg")]
    [DataContract(Name = "OzPowerChat_ConversationHost", Namespace = "Ozeki")]
    public class OzPowerChat_ConversationHost : OzPowerOfC
    {
        #region Chat

        #region Interceptors

        #region For local users
        
        /// <summary>
        /// Returns false, leaving the message to normal delivery, when there is no ToConnection,
        /// when an untagged message has no local conversation, or when the recipient ID has no chat
        /// account. Tagged messages skip the conversation lookup.
        /// </summary>
        private bool outInterceptorForLocalusers(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message;
            if (string.IsNullOrEmpty(msg.ToConnection))
                return false;

            OzFriend friend = new OzFriend(msg.ToConnection, msg.ToAddress, msg.ToStation);

            if (!task.Message.Tags.ContainsTag("Conversation"))
            {
                OzFriend me = new OzFriend(msg.FromConnection, msg.FromAddress, msg.FromStation);
                OzConversation conv = OzConversationManagerLocal.Instance.FindConversation(new[] { friend, me });
                if (conv == null)
                    return false;
            }

            OzChatAccount account = OzChatAccountManager.Instance.FindChatAccount(friend.ConnectionID);
            if (account == null)
                return false;
            account.processFromUser_ChatMessageDecoded(msg, true);
            return true;
        }

        

        /// <summary>
        /// Interceptors are registered when the owner is set, before Start runs.
        /// </summary>
        protected override void OwnerSet()
        {
            setupMsgInterceptors();
        }

        protected override void Start()
        {
            // The account power makes none for a connection of the local domain: the conversation
            // host sets it up under the connection's ID.
            if (PowerHost.GetPower<OzPowerAccount>().Account == null)
            {
                PowerHost.GetPower<OzPowerAccount>().SetupAccount(C.ID);
                PowerHost.GetPower<OzPowerAccount>().StartIfFeatureP2PStarted();
            }
            // The account is read again after the possible setup above. If it is still null, the
            // host flag is not set.
            var account = PowerHost.GetPower<OzPowerAccount>().Account;
            if (account != null)
                account.IsConversationHost = true;
        }

        protected override void SafeDispose()
        {
            base.SafeDispose();
        }

        #endregion

        private void setupMsgInterceptors()
        {
            C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("Powerchat/Out/Local", outInterceptorForLocalusers));
            C.Msg.RegisterSubmitAcceptedInterceptor(submitAcceptedInterceptor);
            C.Msg.RegisterDeliveredInterceptor(deliveredInterceptor);
        }

        /// <summary>
        /// Messages routed from the chat client entity are left alone. Others are readdressed to
        /// C.ID, have any attachment converted into a file chat message, and are added to their
        /// conversation; only non-system messages raise CallOnMessageReceived.
        /// </summary>
        private bool inInterceptorForLocalUsers(OzMessageDeliveryTask task)
        {
            if (isChatMessage(task))
                return false;
            
            OzMessage msg = task.Message;
            msg.ToConnection = C.ID;

            if (msg.AttachmentPresent())
                PowerHost.GetPower<OzPowerAccount>().Account.convertMessageWithFileAttachmentToFileChatMessage(msg);

            getConversation(msg).AddIfNotAdded_FromP2PNetwork(msg);
            if (!msg.IsSystemMessage())
                PowerHost.GetPower<OzPowerAccount>().Account.CallOnMessageReceived(msg);
            return true;
        }

        /// <summary>
        /// FromConnection is split into username, domain and station. The remote participant is
        /// keyed as username@domain, with its station cleared unless it is localhost. The other
        /// participant is this connection at this station.
        /// </summary>
        private OzConversation getConversation(OzMessage msg)
        {
            string domain, station, username;
            CyneTraStrings.GetUsernameAndDomainAndStation(msg.FromConnection, out username, out domain, out station);
            OzFriend from = new OzFriend(msg.FromConnection, msg.FromAddress);
            OzFriend friend = new OzFriend(username + "@" + domain, msg.FromAddress, station);
            friend.ClearStationForNotLocalhost();
            OzFriend to = new OzFriend(C.ID, C.ID, OzFeatureMyComputer.StationID);
            List<OzFriend> participants = new List<OzFriend>{friend, to};
            return OzConversationManagerLocal.Instance.FindOrCreateConversation(participants);

        }

        /// <summary>
        /// True only when the routing source's ID is exactly ChatClient@localhost. A missing
        /// routing result or source counts as not a chat message.
        /// </summary>
        private bool isChatMessage(OzMessageDeliveryTask task)
        {
            if (task.RoutingResult == null)
                return false;
            if (task.RoutingResult.From == null)
                return false;
            if (task.RoutingResult.From.ID != "ChatClient@localhost")
                return false;
            return true;
        }

        /// <summary>
        /// Reports the message as Submitted at this station. Whether the message counts as
        /// intercepted depends on the account accepting the report; a connection of the local
        /// domain has no chat account.
        /// </summary>
        private bool submitAcceptedInterceptor(OzMessageDeliveryTask task)
        {
            if (PowerHost.GetPower<OzPowerAccount>().Account == null)
                return false;
            OzDeliveryReport report = new OzDeliveryReport();
            // The report carries the message's received date and Pending status, and names this
            // station as the delivery station.
            report.DeliveryDate = task.Message.ReceivedDate;
            report.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Pending;
            report.DeliveredToConnection = task.Message.ToConnection;
            report.DeliveredToAddress = task.Message.ToAddress;
            report.DeliveredToStation = OzFeatureMyComputer.StationID;
            string errmsg;
            return PowerHost.GetPower<OzPowerAccount>().Account.HandleDeliveryReport(task.Message, report, out errmsg);
        }

        /// <summary>
        /// System messages and messages without a Conversation tag are not intercepted. An unknown
        /// conversation ID is logged at Info level and also passes through.
        /// </summary>
        private bool deliveredInterceptor(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
                return false;

            if (!task.Message.Tags.ContainsTag("Conversation"))
                return false;
            string conversationID = task.Message.Tags.GetTag("Conversation");
            if (!OzConversationManagerLocal.Instance.ContainsKey(conversationID))
            {
                OzLogger.Log(M.LogSource, LogLevel.Info, "Delivery report received. Could not find matching conversation. " + conversationID);
                return false;
            }
            OzConversation conversation = OzConversationManagerLocal.Instance[conversationID];
            if (conversation == null)
                return false;
            conversation.CreateViewReport_DeliveryReportIntercepted(task.Message);
            return true;
        }
        #endregion
        #endregion

        public override Type[] GetDependencies()
        {
            // Declares the messaging and account powers, which this class reads through PowerHost.
            return new Type[]{typeof (OzPowerMessaging), typeof (OzPowerAccount)};
        }
    }
}
