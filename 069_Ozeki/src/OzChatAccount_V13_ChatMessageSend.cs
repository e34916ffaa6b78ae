/*
 * Sends outgoing chat messages. Both SendChatMessage overloads build a sender with an empty
 * station plus a recipient friend. sendMessage then resolves device numbers, fills missing
 * addresses and signs when signing is enabled. The message goes straight to an existing friend;
 * for anyone else it is queued and a friendship request is sent.
 */
using System.Collections.Generic;
using Ozeki;

namespace Ozeki
{
    partial class OzChatAccount
    {        
        /// <summary>
        /// The recipient's ConnectionID is rebuilt as user@domain, so any station part of
        /// ToConnection is dropped; the station comes from ToStation. ToFriend returns the cached
        /// friend instance, so clearing StationID changes that shared object.
        /// </summary>
        public void SendChatMessage(OzMessage msg)
        {
            OzFriend mySelf = ToFriend();
            mySelf.StationID = "";

            string connection;
            string domain;
            string station;
            CyneTraStrings.GetUsernameAndDomainAndStation(msg.ToConnection, out connection, out domain, out station);
            OzFriend to = new OzFriend(connection + "@" + domain, msg.ToAddress, msg.ToStation) ;
            sendMessage(mySelf, to, msg);
        }

        /// <summary>
        /// Builds a message from this account on this station, tagged with the sender identity and
        /// the optional HTML body. Caller tags are added after the built-in ones.
        /// </summary>
        public void SendChatMessage(OzFriend to, string text, string html = null, Dictionary<string, string> tags = null)
        {
            OzMessage m = new OzMessage();
            m.ToConnection = to.ConnectionID;
            m.ToStation = to.StationID;
            m.ToAddress = to.Address;
            m.FromConnection = NameAtDomain;
            m.FromStation = OzFeatureMyComputer.StationID;
            m.FromAddress = "";
            m.Text = text;

            m.Tags.AddTag("FromConnection", this.NameAtDomain + "@" + OzFeatureMyComputer.StationID);
            m.Tags.AddTag("FromAddress", "");
            m.Tags.AddTag("FromName", this.Name);

            if (html != null)
            {
                m.Tags.AddTag("HtmlBody", html);
            }

            if (tags != null)
            {
                foreach (KeyValuePair<string,string> kvp in tags)
                {
                    m.Tags.AddTag(kvp.Key, kvp.Value);
                }
            }

            var mySelf = ToFriend();
            mySelf.StationID = "";

            sendMessage(mySelf, to, m);
        }

        /// <summary>
        /// Runs the steps in this order: recipient station rewrite, address fill, signature over
        /// the completed message, friendship check. For a non-friend, the message is queued under
        /// to.ID and a friendship request is sent instead of the message.
        /// </summary>
        private void sendMessage(OzFriend mySelf, OzFriend to, OzMessage msg)
        {
            replaceDeviceNubmerToStation(to);
            updateAddress(mySelf, to, msg);
            signMessage(msg);

            if (!OzFriendshipManagerOfClient.Instance.IsFriendOf(mySelf, to))
            {
                storePDUForLaterDelivery(to, msg);
                SendFriendshipRequest(to);
                return;
            }

            sendMessageToFriend(to, msg);
        }

        /// <summary>
        /// A disconnected account first triggers Login, which for remote accounts runs as a
        /// background job; the message is handed on afterwards either way. Local accounts deliver
        /// straight into the recipient account's receive path.
        /// </summary>
        private void sendMessageToFriend(OzFriend to, OzMessage msg)
        {
            if (ConnectionState == OzConnectionState.Disconnected)
            {
                Login();
            }
            if (IsLocalAccount())
            {
                sendLocalMessageToFriend(to, msg);
                return;
            }
            OzFeatureP2P.ChatNetwork.SendMessage(this, to, msg);
        }

        private void sendLocalMessageToFriend(OzFriend to, OzMessage msg)
        {
            to.Account.processFromUser_ChatMessageDecoded(msg);
        }


        /// <summary>
        /// When the recipient domain is a device number known to OzP2PRemoteStationManager, the
        /// recipient is rewritten to localhost on that station.
        /// </summary>
        private void replaceDeviceNubmerToStation(OzFriend to)
        {
            string phone;
            OzP2PRemoteStation station;
            if ((OzP2PRemoteStationManager.Instance.isDeviceNumber(to.Domain, out phone)) && (OzP2PRemoteStationManager.Instance.GetStationID(phone, out station)))
            {
                to.Domain = "localhost";
                to.StationID = station.StationID;
            }
        }

        /// <summary>
        /// Fills the From and To fields only when the connection field is empty; values that are
        /// already set are kept.
        /// </summary>
        private void updateAddress(OzFriend mySelf, OzFriend to, OzMessage msg)
        {
            if (string.IsNullOrEmpty(msg.FromConnection))
            {
                msg.FromConnection = mySelf.ConnectionID;
                msg.FromAddress = mySelf.Address;
            }

            if (string.IsNullOrEmpty(msg.ToConnection))
            {
                msg.ToConnection = to.ConnectionID;
                msg.ToAddress = to.Address;
            }
        }
    }
}
