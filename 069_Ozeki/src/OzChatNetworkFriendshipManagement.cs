/*
 * Turns friend events from the chat server into changes on local accounts, friends, friendships
 * and availability records. Each event carries two chat users, and determineAccount maps a server
 * user ID to a local account. The other user becomes an OzFriend whose ID is that user's ID, then
 * "@", then the account's domain. Added and deleted events are applied to each side that is a
 * local account, while availability and detail updates act for the first user. Changes are written
 * through the client-side friend, availability and friendship managers.
 */
using System.Collections.Generic;
using System.Linq;

namespace Ozeki
{
    public partial class OzChatNetwork
    {

        /// <summary>
        /// Builds the friend ID as the server user ID plus "@" plus the account domain, for example
        /// "u42@d", and copies the name and public key. Available maps to connected; every other
        /// availability maps to disconnected.
        /// </summary>
        private void convertServerFriendToLocalFriend(OzChatAccount account, OzChatUser user, out OzFriend friend, out OzAvailability availability)
        {
            string connectionID = user.UserID + "@" + account.Domain;

            friend = new OzFriend(connectionID);
            friend.Name = user.NickOrFullName;
            friend.RSAPublicKey = user.PublicKey;

            availability = new OzAvailability(friend);
            if (user.Availability == OzChatUserAvailabilty.Available) {
                availability.SetConnected();
            }
            else {
                availability.SetDisconnected();
            }
        }

        /// <summary>
        /// Uses the same ID scheme as above but sets only the name. errorMessage is left null and
        /// the result is true.
        /// </summary>
        private bool convertChatUserToFriend(OzChatAccount account, OzChatUser user, out OzFriend friend, out string errorMessage)
        {
            string connectionID = user.UserID + "@" + account.Domain;

            errorMessage = null;
            friend = new OzFriend(connectionID);
            friend.Name = user.NickOrFullName;

            return true;
        }

        private void Client_OnFriendAdded(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            OzChatClientSimple callerClient = (OzChatClientSimple)sender;

            // determine normal account
            if (determineAccount(callerClient, e.Item1.UserID, out OzChatAccount acc1)) {
                OzFriend friend = new OzFriend(e.Item2.UserID + "@" + acc1.Domain);
                friend.Name = e.Item2.NickOrFullName;
                reportFriendAddedToAccount(acc1, friend);

                Client_OnFriendAvailabilityUpdated(sender, new(e.Item1, e.Item2));
            }

            // This is the mirror case and runs independently, so a friendship between two local
            // accounts is recorded on both. The swapped event arguments make the availability
            // update treat Item1 as the friend.
            if (determineAccount(callerClient, e.Item2.UserID, out OzChatAccount acc2)) {
                OzFriend friend = new OzFriend(e.Item1.UserID + "@" + acc2.Domain);
                friend.Name = e.Item1.NickOrFullName;
                reportFriendAddedToAccount(acc2, friend);

                Client_OnFriendAvailabilityUpdated(sender, new(e.Item2, e.Item1));
            }
        }

        private void reportFriendAddedToAccount(OzChatAccount acc, OzFriend friend)
        {
            // Pairs the account's own friend entry with the new friend and passes it through the
            // account's friendship request handling. Both out results are discarded.
            OzFriendship friendship = new OzFriendship(acc.ToFriend(), friend);
            acc.HandleFriendShipRequested(friendship, out _, out _);
        }

        private void Client_OnFriendDeleted(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            var callerClient = (OzChatClientSimple)sender;

            // determine normal account
            if (determineAccount(callerClient, e.Item1.UserID, out OzChatAccount acc1)) {
                var friend = new OzFriend(e.Item2.UserID + "@" + acc1.Domain);
                acc1.RemoveFriendshipLocally(acc1.ToFriend(), friend);
            }

            if (determineAccount(callerClient, e.Item2.UserID, out OzChatAccount acc2)) {
                var friend = new OzFriend(e.Item1.UserID + "@" + acc2.Domain);
                acc2.RemoveFriendshipLocally(acc2.ToFriend(), friend);
            }
        }

        private void Client_OnFriendAvailabilityUpdated(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            if (!determineAccount((OzChatClientSimple)sender, e.Item1.UserID, out OzChatAccount acc)) {
                return;
            }

            string friendID = e.Item2.UserID + "@" + acc.Domain;
            // A friend not already known to the friend manager is ignored, so availability updates
            // never create friends.
            if (!OzFriendManagerOfClient.Instance.FindFriend(friendID, out OzFriend f)) {
                return;
            }

            // To Friend
            if (e.Item2.Availability == OzChatUserAvailabilty.Available) {
                f.ConnectionState = OzConnectionState.Connected;
            }
            else {
                f.ConnectionState = OzConnectionState.Disconnected;
            }

            // To Availability
            var updatedAvailability = new OzAvailability(f);
            if (e.Item2.Availability == OzChatUserAvailabilty.Available) {
                updatedAvailability.SetConnected();
            }
            else {
                updatedAvailability.SetDisconnected();
            }

            // To storage.
            OzAvailabilityManagerOfClient.Instance.UpdateAvailability(updatedAvailability, out _, out _);
        }

        private void Client_OnFriendDetailsUpdated(object sender, OzEventArgs<OzChatUser, OzChatUser> e)
        {
            if (!determineAccount((OzChatClientSimple)sender, e.Item1.UserID, out OzChatAccount currAccount)) {
                return;
            }

            var userUpdated = e.Item2;

            // Is it the updated field on user?
            if (determineAccount((OzChatClientSimple)sender, userUpdated.UserID, out OzChatAccount userUpdatedAccount)) {
                updateAccountDetails(userUpdatedAccount, userUpdated);
            }

            // Independently of the step above, the updated user's friend record as seen by the
            // current account is renamed.
            string userUpdatedFriendID = e.Item2.UserID + "@" + currAccount.Domain;
            if (OzFriendManagerOfClient.Instance.FindFriend(userUpdatedFriendID, out OzFriend currAccountFriendOfUserUpdated)) {
                updateFriendDetails(currAccount, currAccountFriendOfUserUpdated, userUpdated);
            }
        }

        private void updateAccountDetails(OzChatAccount account, OzChatUser userUpdated)
        {
            // The account is saved only when the nickname actually differs, so repeated events
            // cause no writes.
            if (account.NickName == userUpdated.NickOrFullName) {
                return; // no change
            }

            account.NickName = userUpdated.NickOrFullName;
            OzChatAccountManager.Instance.UpdateItem(account);
        }

        private void updateFriendDetails(OzChatAccount account, OzFriend friend, OzChatUser userUpdated)
        {
            if (friend.Name == userUpdated.NickOrFullName) {
                return; // no change
            }

            friend.Name = userUpdated.NickOrFullName;
            OzFriendManagerOfClient.Instance.UpdateItem(friend);
            // The renamed friend is saved even when no friendship matches. Only a matching
            // friendship is saved again and triggers the friend list update event.
            var friendship = OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(account.ToFriend()).FirstOrDefault(f => f.Matches(friend));
            if (friendship == null) {
                return;
            }

            OzFriendshipManagerOfClient.Instance.UpdateItem(friendship);
            account.CallOnFriendListUpdated();
        }
    }
}
