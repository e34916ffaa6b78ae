/*
 * Keeps the network's chat clients in a concurrent map and links their server events to the
 * network's own handlers and events. initChatClients creates the map, and it must run before any
 * lookup because the field is null until then. subscribeClientEvents wires a client's link,
 * conversation and friend events to handlers spread across the partial class. Link events become
 * network connection events by finding the key under which the sending client is stored.
 * getChatClientAndUser resolves an account to its client and to the logged-on user object that
 * login placed in the account's state objects.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    public partial class OzChatNetwork
    {
        /// <summary>
        /// getChatClientAndUser and login look clients up by account.Domain. The link handlers scan
        /// it by value, so the same client instance is matched by reference.
        /// </summary>
        private ConcurrentDictionary<string, OzChatClientSimple> ChatClients;
        /// <summary>
        /// login stores the OzChatUser in account.StateObjects under this key, and
        /// getChatClientAndUser reads it back with the same key.
        /// </summary>
        private const string ChatClientUser = "ChatClientUser";

        /// <summary>
        /// Searches for the account whose NameAtDomain equals the server user ID joined with the
        /// client name. For example, connectionID "bob" on a client named "srv" searches for
        /// "bob@srv".
        /// </summary>
        private bool determineAccount(OzChatClientSimple client, string connectionID, out OzChatAccount acc)
        {
            string searchName = connectionID + "@" + client.Name;
            acc = OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == searchName).First();
            return acc != null;
        }

        /// <summary>
        /// Checks three things in order and stops at the first failure with its own message: a
        /// client exists for the account's domain, a user has been stored (login has run), and the
        /// stored object is an OzChatUser. user stays null on each failure.
        /// </summary>
        private bool getChatClientAndUser(OzChatAccount account, out OzChatClientSimple client, out OzChatUser user, out string errorMessage)
        {
            user = null;
            errorMessage = null;

            if (!ChatClients.TryGetValue(account.Domain, out client)) {
                errorMessage = "Could not find chat client for domain " + account.Domain;
                return false;
            }

            if (!account.StateObjects.TryGetValue(ChatClientUser, out object stateObject)) {
                errorMessage = "This account has not yet logged on " + account.Name;
                return false;
            }

            user = stateObject as OzChatUser;
            if (user == null) {
                errorMessage = "The returned object is not a valid chat client user.";
                return false;
            }

            return true;
        }

        private void subscribeClientEvents(OzChatClientSimple client)
        {
            client.OnServerLinkEstablished += client_OnServerLinkEstablished;
            client.OnServerLinkLost += client_OnServerLinkLost;

            // Added and details-updated conversations both go to one handler, which converts the
            // conversation and adds or updates it either way.
            client.OnConversationAdded += client_OnConversationAddedOrUpdated;
            client.OnConversationDetailsUpdated += client_OnConversationAddedOrUpdated;
            client.OnConversationDeleted += client_OnConversationDeleted;

            client.OnConversationUpdated += client_OnConversationUpdated;

            client.OnFriendAdded += Client_OnFriendAdded;
            client.OnFriendDeleted += Client_OnFriendDeleted;
            client.OnFriendDetailsUpdated += Client_OnFriendDetailsUpdated;

            client.OnFriendAvailabilityUpdated += Client_OnFriendAvailabilityUpdated;
        }

        private void client_OnServerLinkEstablished(object sender, EventArgs e)
        {
            OzChatClientSimple client = sender as OzChatClientSimple;

            // Iterates a snapshot of the keys and re-reads each value, so concurrent adds or
            // removals do not break the loop. Only the first key holding this client raises the
            // event, and a client that is not in the map raises nothing.
            foreach (string domainOrServer in ChatClients.Keys.ToList()) {
                if (ChatClients.TryGetValue(domainOrServer, out OzChatClientSimple clientCopy) && clientCopy == client) {
                    callOnNetworkConnection_Established(domainOrServer);
                    return;
                }
            } //foreach
        }

        private void client_OnServerLinkLost(object sender, EventArgs e)
        {
            OzChatClientSimple client = sender as OzChatClientSimple;

            foreach (string domainOrServer in ChatClients.Keys.ToList()) {
                if (ChatClients.TryGetValue(domainOrServer, out OzChatClientSimple clientCopy) && clientCopy == client) {
                    // Whatever made the client drop its link, the lost event always carries this
                    // fixed reason text.
                    callOnNetworkConnection_Lost(domainOrServer, "UDP link lost");
                    return;
                }
            } //foreach
        }

        private void callOnNetworkConnection_Established(string domainOrServer)
        {
            OnNetworkConnection_Established.Raise(this, new OzEventArgs<string>(domainOrServer));
        }

        private void callOnNetworkConnection_Lost(string domainOrServer, string errorMessage)
        {
            OnNetworkConnection_Lost.Raise(this, new OzEventArgs<string, string>(domainOrServer, errorMessage));
        }

        private void initChatClients()
        {
            ChatClients = new ConcurrentDictionary<string, OzChatClientSimple>();
        }
    }
}
