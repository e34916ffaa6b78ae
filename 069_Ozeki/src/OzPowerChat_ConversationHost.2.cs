/*
 * Makes a connection's chat account the host of its conversations and hooks it into the message
 * pipeline. When the owner is set, an out interceptor, a submit-accepted interceptor and a
 * delivered interceptor are registered on C.Msg. Start sets the account up under C.ID and flags it
 * as conversation host. An outgoing message goes to the receiver's chat account if it has a
 * Conversation tag or belongs to an existing conversation. Accepted submits become delivery
 * reports for the account. Delivered messages whose tag names a known conversation produce view
 * reports.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat conversation host")]
    [OzA_Icon("MessageSettings_top_menu.svg")]
    [DataContract(Name = "OzPowerChat_ConversationHost", Namespace = "Ozeki")]
    public class OzPowerChat_ConversationHost : OzPowerOfC
    {

        protected override void OwnerSet()
        {
            setupMsgInterceptors();
        }
        /// <summary>
        /// Sets the account up even for localhost connections, for which OzPowerAccount makes none
        /// itself. GetDependencies ensures the account power exists.
        /// </summary>
        protected override void Start()
        {
            OzPowerAccount pwrAccount = PowerHost.GetPower<OzPowerAccount>();
            pwrAccount.SetupAccount(C.ID);
            pwrAccount.Account.IsConversationHost = true;
        }
         
        protected override void SafeDispose()
        {
            base.SafeDispose();
        }
        private void setupMsgInterceptors()
        {
            C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("Powerchat/Out/Local", outInterceptorForLocalusers));
            C.Msg.RegisterSubmitAcceptedInterceptor(submitAcceptedInterceptor);
            C.Msg.RegisterDeliveredInterceptor(deliveredInterceptor);
        }

        /// <summary>
        /// Returns false for messages routed from the chat client. Other messages are addressed to
        /// this connection and converted if they carry an attachment. They are then added to the
        /// conversation and raised as received unless they are system messages; the method returns
        /// true.
        /// </summary>
        private bool inInterceptorForLocalUsers(OzMessageDeliveryTask task)
        {
            if (isChatMessage(task))
            {
                return false;
            }

            OzMessage msg = task.Message;
            msg.ToConnection = C.ID;
            if (msg.AttachmentPresent())
            {
                PowerHost.GetPower<OzPowerAccount>().Account.convertMessageWithFileAttachmentToFileChatMessage(msg);
            }
            var conv =  getConversation(msg);
            conv.AddIfNotAdded_FromP2PNetwork(msg);
            if (!msg.IsSystemMessage())
            {
                PowerHost.GetPower<OzPowerAccount>().Account.CallOnMessageReceived(msg);
            }
            return true;
        }


        /// <summary>
        /// The sender ID is split into name, domain and station. The sender friend is built from
        /// name@domain with that station, then ClearStationForNotLocalhost is applied. It is paired
        /// with this connection at the local station to find or create the conversation.
        /// </summary>
        private OzConversation getConversation(OzMessage msg)
        {
            CyneTraStrings.GetUsernameAndDomainAndStation(msg.FromConnection, out string senderName, out string senderDomain, out string senderStationID);
            new OzFriend(msg.FromConnection, msg.FromAddress);
            var senders = new OzFriend(senderName + "@" + senderDomain, msg.FromAddress, senderStationID);
            senders.ClearStationForNotLocalhost();


            var receiver = new OzFriend(C.ID, C.ID, OzFeatureMyComputer.StationID);
            var friends = new System.Collections.Generic.List<OzFriend>();
            friends.Add(senders);
            friends.Add(receiver);
            var conv =  OzConversationManagerLocal.Instance.FindOrCreateConversation(friends, true);
            return conv;
        }

        /// <summary>
        /// True only when the routing result and its From are both set and From.ID equals the fixed
        /// chat-client ID. Any missing piece gives false instead of an exception.
        /// </summary>
        private bool isChatMessage(OzMessageDeliveryTask task)
        {
            if (task.RoutingResult == null)
            {
                return false;
            }
            if (task.RoutingResult.From == null)
            {
                return false;
            }
            if (task.RoutingResult.From.ID != "ChatClient@localhost")
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Builds a Delivered report dated with the message's ReceivedDate, sent to its To
        /// connection and address at this station. The account's HandleDeliveryReport result
        /// becomes the interceptor result.
        /// </summary>
        private bool submitAcceptedInterceptor(OzMessageDeliveryTask task)
        {
            OzDeliveryReport dlv = new OzDeliveryReport();
            dlv.DeliveryDate = task.Message.ReceivedDate;
            dlv.DeliveryStatus = OzDeliveryReport.DeliveryStatusType.Delivered;
            dlv.DeliveredToConnection = task.Message.ToConnection;
            dlv.DeliveredToAddress = task.Message.ToAddress;
            dlv.DeliveredToStation = OzFeatureMyComputer.StationID;
            return PowerHost.GetPower<OzPowerAccount>().Account.HandleDeliveryReport(task.Message, dlv);
        }

        /// <summary>
        /// Only non-system messages whose Conversation tag names a conversation known to the local
        /// manager get a view report. An unknown ID is logged at debug level and returns false.
        /// </summary>
        private bool deliveredInterceptor(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
            {
                return false;
            }
            if (!task.Message.Tags.ContainsTag("Conversation"))
            {
                return false;
            }
            var convID = task.Message.Tags.GetTag("Conversation");
            if (!OzConversationManagerLocal.Instance.ContainsKey(convID))
            {
                OzLogger.Log(M.LogSource, LogLevel.Debug,
                    "Delivery report received. Could not find matching conversation. " + convID);
                return false;
            }
            var conv = OzConversationManagerLocal.Instance[convID];
            if (conv == null)
            {
                return false;
            }

            conv.CreateViewReport_DeliveryReportIntercepted(task.Message);

            return true;
        }
        /// <summary>
        /// A message with no ToConnection is not handled. An untagged message is handled only if a
        /// conversation between receiver and sender already exists; tagged messages skip that
        /// check. A receiver without a chat account also gives false.
        /// </summary>
        private bool outInterceptorForLocalusers(OzMessageDeliveryTask task)
        {
            OzMessage msg = task.Message;
            if (string.IsNullOrEmpty(msg.ToConnection))
            {
                return false;
            }

            var receiver = new OzFriend(msg.ToConnection, msg.ToAddress, msg.ToStation);
            if (!task.Message.Tags.ContainsTag("Conversation"))
            {
                var senders = new OzFriend(msg.FromConnection, msg.FromAddress, msg.FromStation);
                if (OzConversationManagerLocal.Instance.FindConversation(receiver, senders) == null)
                {
                    return false;
                }
            }

            var account = OzChatAccountManager.Instance.FindChatAccount(receiver.ConnectionID);
            if (account == null)
            {
                return false;
            }

            account.processFromUser_ChatMessageDecoded(msg, true);
            return true;
        }


        /// <summary>
        /// OzPowerAccount is fetched in Start and in the interceptors with no null check, so it has
        /// to be present.
        /// </summary>
        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerMessaging), typeof(OzPowerAccount) };
        }
    }
}
