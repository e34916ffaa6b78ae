using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Chat network", ShortName = "Network")]
    [DataContract(Name = "OzChatNetwork", Namespace = "Ozeki")]
    public partial class OzChatNetwork
    {
        /// <summary>
        /// One client per domain, keyed by the account's Domain string; each client serves every
        /// local account on that domain.
        /// </summary>
        private ConcurrentDictionary<string, OzChatClientSimple> ChatClients;
        /// <summary>
        /// Key under which login stores the account's OzChatUser in account.StateObjects;
        /// getChatClientAndUser reads it back from there.
        /// </summary>
        private const string ChatClientUser = "ChatClientUser";

        /// <summary>
        /// Finds the local account for a network user ID by matching "userID@clientName". The
        /// client's Name is set to the domain when it is created, so this equals the account's
        /// NameAtDomain.
        /// </summary>
        private bool determineAccount(OzChatClientSimple client, string connectionID, out OzChatAccount acc)
        {
            string searchName = connectionID + "@" + client.Name;
            acc = OzChatAccountManager.Instance.Select().Where(x => x.NameAtDomain == searchName).First();
            return acc != null;
        }

        /// <summary>
        /// Shared precondition for every per-account network call: a client must exist for the
        /// account's domain, and Login must have stored a user object. Each failure sets its own
        /// error message, and on failure user stays null.
        /// </summary>
        private bool getChatClientAndUser(OzChatAccount account, out OzChatClientSimple client, out OzChatUser user, out string errorMessage)
        {
            user = null;
            errorMessage = null;

            if (!ChatClients.TryGetValue(account.Domain, out client)) {
                errorMessage = "Could not find chat client for domain " + account.Domain;
                return false;
            }

            if (!account.StateObjects.TryGetValue(ChatClientUser, out object user_str)) {
                errorMessage = "This account has not yet logged on " + account.Name;
                return false;
            }

            // "as" turns a stored value of the wrong type into null, so that case takes this
            // branch instead of throwing.
            user = user_str as OzChatUser;
            if (user == null) {
                errorMessage = "The returned object is not a valid chat client user.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Order matters: the singletons are created before anything uses them, and the client
        /// dictionary is built last. Until Initialize runs, ChatClients is null and every other
        /// member would throw.
        /// </summary>
        public void Initialize()
        {
            OzAuthenticationProviderP2PSimple.CreateInstance();
            OzFriendshipManagerOfClient.CreateInstance();
            OzChatClientSimple.LoggingEnabled = true;

            OzLogger.Log(OzChatClientSimple.LogSource, LogLevel.Information, "---------- BOOT ----------");
            OzLogger.Log(OzChatClientSimple.LogSourceCom, LogLevel.Information, "---------- BOOT ----------");

            initChatClients();
        }

        public bool IsNetworkConnected(OzChatAccount account)
        {
            // An empty domain can never be a dictionary key here, so it is reported as not
            // connected without a lookup.
            if (string.IsNullOrEmpty(account.Domain)) {
                return false;
            }

            // "Connected" only means a client object is registered for the domain. It says nothing
            // about the state of the server link.
            if (!ChatClients.TryGetValue(account.Domain, out OzChatClientSimple client)) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Idempotent per domain. A second call for the same domain returns true and keeps the
        /// existing client along with its event subscriptions.
        /// </summary>
        public bool ConnectNetwork(OzChatAccount account)
        {
            // search existing client based on account.Domain
            if (ChatClients.TryGetValue(account.Domain, out OzChatClientSimple clientA)) {
                return true;
            }

            // Create new client
            OzChatClientSimple client = new OzChatClientSimple();
            client.Name = account.Domain;
            client.HttpServerAddress = account.Domain;
            client.Persistent = true;
            // Handlers are attached before the client is published in the dictionary, so no event
            // from a registered client is missed.
            subscribeClientEvents(client);

            // Register
            if (!ChatClients.TryAdd(account.Domain, client)) {
                // TryAdd fails only if another thread registered the same domain in the meantime.
                // The new client is then not used and false is returned.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Drops every stored server address for the account's domain. The client registered in
        /// ChatClients is left in place.
        /// </summary>
        public void ResetNetwork(OzChatAccount account)
        {
            string domain = account.Domain;
            var l = OzChatServerAddressManager.Instance.Select().Where(x => x.Domain == domain).Query();
            OzChatServerAddressManager.Instance.Remove(l, true);
        }

        private void subscribeClientEvents(OzChatClientSimple client)
        {
            client.OnServerLinkEstablished += client_OnServerLinkEstablished;
            client.OnServerLinkLost += client_OnServerLinkLost;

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
            // The sender is mapped back to its domain by reference search, because the event
            // carries no domain.
            OzChatClientSimple client = sender as OzChatClientSimple;

            // The keys are snapshotted with ToList so the loop is not affected by concurrent adds.
            // TryGetValue still guards against an entry disappearing between the snapshot and the
            // lookup.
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
                    callOnNetworkConnection_Lost(domainOrServer, "UDP link lost");
                    return;
                }
            } //foreach
        }

        public event EventHandler<OzEventArgs<string /* domain or server*/>> OnNetworkConnection_Established;

        /// <summary>
        /// Raise is called on a possibly null event field; it is an extension method, so a null
        /// receiver does not throw at the call site.
        /// </summary>
        private void callOnNetworkConnection_Established(string domainOrServer)
        {
            OnNetworkConnection_Established.Raise(this, new(domainOrServer));
        }

        public event EventHandler<OzEventArgs<string, string>> OnNetworkConnection_Lost; //< first : domain or server,  second : reason

        private void callOnNetworkConnection_Lost(string domainOrServer, string errorMessage)
        {
            OnNetworkConnection_Lost.Raise(this, new(domainOrServer, errorMessage));
        }

        private void initChatClients()
        {
            ChatClients = new ConcurrentDictionary<string, OzChatClientSimple>();
        }
    }
}
