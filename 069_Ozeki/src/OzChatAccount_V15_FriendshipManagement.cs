/*
 * Accepts or rejects friendship requests and sends messages that were waiting for new friends. A
 * request is stored only if neither side is blocked by this account, at least one side is on this
 * computer and at least one side is a known chat account.
 */
using System.Collections.Generic;
using Ozeki;
namespace Ozeki
{
    partial class OzChatAccount
    {
        /// <summary>
        /// Null, blocked or non-local requests return false with both flags false. For accepted
        /// requests, the manager's UpdateFriendship sets updated and created.
        /// </summary>
        public bool HandleFriendShipRequested(OzFriendship friendship, out bool updated, out bool created)
        {
            updated = false;
            created = false;

            if (friendship == null)
                return false;

            if (blackListedFriendShip(friendship))
            {
                return false;
            }

            if (!localValidFriendship(friendship))
            {
                return false;
            }

            OzFriendshipManagerOfClient.Instance.UpdateFriendship(friendship, out updated, out created);
            return true;
        }

        /// <summary>
        /// For each new friendship, the queued messages for the other party are sent. That still
        /// depends on the availability check in sendMessagesStoredForLaterDelivery.
        /// </summary>
        public void SendPendingMessagesToNewFriends(List<OzFriendship> newFriendships)
        {
            foreach (OzFriendship f in newFriendships)
            {
                OzFriend friend = f.OtherFriend(this.ToFriend());
                sendMessagesStoredForLaterDelivery(friend);
            }
        }

        private bool blackListedFriendShip(OzFriendship friendship)
        {
            if (IsOnBlackList(friendship.Friend1))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Friendship request rejected because " + friendship.Friend1.ToString() + " is black listed");
                return true;
            }

            if (IsOnBlackList(friendship.Friend2))
            {
                OzLogger.Log(LogSource, LogLevel.Warning, "Friendship request rejected because " + friendship.Friend2.ToString() + " is black listed");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true only when a friendship between this account and f exists and is blocked by
        /// this account. With no friendship, f counts as not blocked.
        /// </summary>
        public bool IsOnBlackList( OzFriend f )
        {
            var me  = ToFriend();
            OzFriendship ff = OzFriendshipManagerOfClient.Instance.FindFriendship(me, f);
            if (ff == null)
                return false;
            if (ff.IsBlockedBy(me))
                return true;
            return false;
        }

        /// <summary>
        /// Either friend's station must match this computer's station, and at least one friend's
        /// ConnectionID must resolve to a chat account through OzChatAccountManager.
        /// </summary>
        private bool localValidFriendship(OzFriendship friendship)
        {
            bool containsLocalStationID = friendship.Friend1.StationIDMatches(OzFeatureMyComputer.StationID)
                                          || friendship.Friend2.StationIDMatches(OzFeatureMyComputer.StationID);
      
            if (!containsLocalStationID)
            {
                return false;
            }

            OzChatAccount account1 = OzChatAccountManager.Instance.FindChatAccount(friendship.Friend1.ConnectionID);
            OzChatAccount account2 = OzChatAccountManager.Instance.FindChatAccount(friendship.Friend2.ConnectionID);

           
            if ((account1 == null) && (account2 == null))
            {
                return false;
            }

            return true;
        }
    }
}
