/*
 * Adds a power to a mail client that registers an outbound interceptor on the client's messaging
 * once its owner is set. For each message, the interceptor finds the friendships of this client,
 * presented as a friend whose address is the message's sender. It then forwards a copy to every
 * available endpoint of each friend as a peer chat message. The power requires account and
 * messaging powers on the same owner.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat mail")]
    [OzA_Description("Allows you to chat with remote addresses. For example if you add this power to an e-mail client (POP3 or IMAP), you can chat with your e-mail contacts. If you add this power to an SMS client you can chat with mobile phones using SMS text messages.")]
    [OzA_Icon("OzIcon_social_media/012-mail.svg")]
    [DataContract(Name = "OzPowerChat_ForwardOutToNetwork_EmailChat", Namespace = "Ozeki")]
    public class OzPowerChat_ForwardOutToNetwork_EmailChat : OzPowerOfC
    {
        protected override void OwnerSet() { setupMsgInterceptor(); }

        public override void OwnerUninstalled() { }

        /// <summary>
        /// Cached friend view of the owner, built once; its Address is overwritten with each
        /// message's sender before the friendship lookup.
        /// </summary>
        OzFriend _friend;
        protected OzFriend CAsFriend()
        {
            if (_friend != null) return _friend;
            _friend = OzFriend.CreateFromC(C);
            return _friend;
        }

        public override Type[] GetDependencies()
        {
            return new Type[] { typeof(OzPowerAccount), typeof(OzPowerMessaging) };
        }

        protected void setupMsgInterceptor()
        {
            C.Msg.RegisterOutInterceptor(new OzMessageInterceptor("PowerChat/Out/ForwardToNetwork/EmailChat", OutInterceptorForEmailChatFriends));
        }
        private bool OutInterceptorForEmailChatFriends(OzMessageDeliveryTask task)
        {
            bool isIntercepted;
            // The helper sets isIntercepted to true on every path and returns true, so this
            // returns true for every message, including one with no matching friendship.
            if (intercept_ForwardTo_AddressedFriends(task, out isIntercepted)) return isIntercepted;

            return false;
        }

        private bool intercept_ForwardTo_AddressedFriends(OzMessageDeliveryTask task, out bool isIntercepted)
        {
            isIntercepted = true;

            OzFriend friendwithAddress = CAsFriend();
            friendwithAddress.Address = task.Message.FromAddress;


            List<OzFriend> friends = OzFriendshipManagerOfClient.Instance.GetFriendsOf(friendwithAddress);
            if (friends.Count == 0)
            {
                // we cannot determine to which email client to forward this message.
                if (C.Config.CanLogMessagingEvents)
                    OzLogger.Log(C.LogSource, LogLevel.Debug, "No friendships found for this sender: " + task.Message.FromAddress);
                // Reports the message as handled even though nothing was forwarded.
                return true;
            }
            isIntercepted = true;
            foreach (OzFriend friend in friends)
            {
                // Each friend gets its own fork with a new ID, so the copies don't share an
                // identity. For example, two friends yield two messages with distinct IDs, both
                // from this client on this station.
                var msg = task.Message.Fork();
                msg.CreateNewID();
                msg.ToConnection = friend.ConnectionID;
                msg.ToStation = friend.StationID;
                msg.ToAddress = friend.Address;
                msg.FromConnection = C.ID;
                msg.FromStation = OzFeatureMyComputer.StationID;

                // Availability is queried by connection and address with an empty second argument;
                // an empty result is only logged; each availability gets the copy as a chat message.
                List<OzAvailability> availabilities = OzAvailabilityManagerOfClient.Instance.GetAvailability(friend.ConnectionID, "", friend.Address);
                if (availabilities.Count == 0)
                {
                    if (C.Config.CanLogMessagingEvents)
                        OzLogger.Log(C.LogSource, LogLevel.Info, "No availabilities found for : " + friend.ConnectionID + " (" + friend.Address + ")");
                }

                foreach (OzAvailability av in availabilities)
                {
                    // Sender and recipient are written as connection@station, and each send passes
                    // the availability's RSA public key.
                    OzChatClient.Instance.MasterSendMessage(C.LogSource, av.RSAPublicKey, C.ID + "@" + OzFeatureMyComputer.StationID, av.ConnectionID + "@" + av.StationID, new OzPDU_U2U_ChatMessage(msg));
                }
            }

            return isIntercepted;
        }
    }
}
