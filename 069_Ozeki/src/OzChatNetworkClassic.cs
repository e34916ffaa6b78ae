/*
 * Runs the client side of a chat network in which an account logs in through its domain
 * controller, shares friendship and availability data with domain controllers, relays and other
 * client stations, and sends chat messages and receipts to each known station of a friend. Every
 * outgoing packet goes through OzChatClient.Instance.MasterSendMessage with a public key and a
 * sender and target address. The key comes from a DNS record, a remote station, a cached
 * availability or the local encryption feature. Incoming packets enter through
 * HandleP2PMessageReceived, which routes them by command string to the login, friend-info and
 * per-account handlers. State is shared through singletons: the availability, friendship, relay
 * and domain managers and the DNS client. Initialize creates several of these and subscribes to
 * domain events, so it has to run before the other methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
namespace Ozeki
{
    /// <summary>
    /// Chat network that reaches friends through domain controllers and relays.
    /// </summary>
    [OzA_NiceTypeName("Chat network", ShortName = "Network")]
    [DataContract(Name = "OzChatNetworkClassic", Namespace = "Ozeki")]
    public class OzChatNetworkClassic : OzChatNetwork
    {
        /// <summary>
        /// Performs the login function
        /// </summary>
        /// <param name="account"></param>
        public override void Login(OzChatAccount account)
        {
            // The request is built before the domain lookup, so the credentials and the encoded
            // private key are packed even when the lookup then fails and nothing is sent.
            OzPDU_U2U_LoginRequest pdu = createLoginPDU(account);

            // The second argument is true here, while ResetNetwork and the connection-lost handler
            // pass false right after clearing or losing the domain. A failed lookup raises
            // CallOnLoginFailed and no request is sent.
            OzChatDNSRecord domainRecord = OzChatDNSClient.Instance.LookupDNSRecord(account.Domain, true);
            if (domainRecord == null)
            {
                CallOnLoginFailed(account, "Could not look up domain " + account.Domain);
                return;
            }

            // The sender address comes from GetFromAddress for the account's domain. The target is
            // the controller endpoint from the DNS record, and the message is passed with that
            // record's domain controller public key.
            string fromStation = OzChatClient.GetFromAddress(account.Domain);
            string toStation = domainRecord.GetDomainControllerEndpoint();

            OzChatClient.Instance.MasterSendMessage(account.LogSource, domainRecord.DomainControllerPublicKey, fromStation, toStation, pdu);
        }
        /// <summary>
        /// Fills a login request from the account: name, password and domain, the station-wide RSA
        /// public key of the encryption feature, and the account's encoded private key. It also
        /// adds the public half of the account key, which is null when the account has no RSA key
        /// because of the ?. operator.
        /// </summary>
        private OzPDU_U2U_LoginRequest createLoginPDU(OzChatAccount account)
        {
            OzPDU_U2U_LoginRequest pdu = new OzPDU_U2U_LoginRequest();
            pdu.Username = account.Name;
            pdu.Password = account.Password;
            pdu.Domain = account.Domain;
            pdu.RSAPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
            pdu.UserPrivateKey = account.RSAKeyEncoded;
            pdu.UserPublicKey = account.RSAKey?.PublicKey;
            pdu.TypeName = account.TypeName;
            pdu.TypeNameNice = account.TypeNameNice;
            return pdu;
        }
        /// <summary>
        /// Only a Rejected submit status counts as a login failure here. Any other status is
        /// ignored.
        /// </summary>
        public void ProcessLoginSubmitResult(OzChatAccount acc, OzSubmitReport submitReport)
        {
            if (submitReport.SubmitStatus == OzSubmitReport.SubmitStatusType.Rejected)
                CallOnLoginFailed(acc, "Could not submit login request. " + submitReport.StatusMessage);
        }
        /// <summary>
        /// Likewise, only NotDelivered ends the login as failed. Every other delivery status is
        /// ignored.
        /// </summary>
        public void ProcessLoginDeliveryResult(OzChatAccount acc, OzDeliveryReport submitReport)
        {
            if (submitReport.DeliveryStatus == OzDeliveryReport.DeliveryStatusType.NotDelivered)
                CallOnLoginFailed(acc, "Could not delivery login request. " + submitReport.StatusMessage);
        }
        /// <summary>
        /// Reached from HandleP2PMessageReceived. On success, the private key returned by the
        /// controller is imported from PEM using the account password into a fresh OzRSAKeys
        /// instance, and its PrivateKey string goes to CallOnLoginSuccesful. Any other result
        /// reports the response's error message as a failure.
        /// </summary>
        public void processFromDomainController_LoginResponse(OzChatAccount acc, OzPDU_U2U_LoginResponse pdu)
        {
            if (pdu.GetResult() == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                OzRSAKeys keys = new OzRSAKeys(true, 2048);
                keys.ImportFromPEM(pdu.RSAPrivateKey, acc.Password, out _);
                string privKey = keys.PrivateKey;
                CallOnLoginSuccesful(acc, privKey, null);
            }
            else
            {
                CallOnLoginFailed(acc, pdu.ErrorMessage);
            }
        }
        /// <summary>
        /// Each friendship CSV is parsed and offered to the account, which reports whether it
        /// created a new pending friend or a new confirmed friend. The packet's availabilities are
        /// always applied, even if no friendship changed. Only when at least one friendship was new
        /// does the client answer the sender with its own availability and flush queued messages to
        /// the newly confirmed friends. Example: two entries, one already known and one newly
        /// confirmed, give infoProcessed true and a one-item newFriendships list.
        /// </summary>
        public void process_FriendInfo(OzChatAccount acc, OzPDU_U2U_FriendInfo pdu)
        {
            bool infoProcessed = false;

            List<OzFriendship> newFriendships = new List<OzFriendship>();

            foreach (string friendShipCsv in pdu.Friendships)
            {
                OzFriendship friendShip = OzPDU_U2U_FriendInfo.FriendshipFromCSV(friendShipCsv);

                // When this returns false the friendship was not handled, and its out flags are
                // not looked at.
                if (acc.HandleFriendShipRequested(friendShip, out var newPendingFriend, out var newOkFriend))
                {
                    if (newOkFriend)
                        newFriendships.Add(friendShip);

                    // The |= operators accumulate over the whole loop, so a single new friendship
                    // anywhere is enough to trigger the reply below.
                    infoProcessed |= newPendingFriend;
                    infoProcessed |= newOkFriend;
                }

            }

            updateFriendAvailabilites(pdu.Availabilities);

            if (!infoProcessed)
                return;

            // The availability reply goes out before pending messages are passed to the new
            // friends.
            returnMyAvailabilityToRelay(acc, pdu);
            acc.SendPendingMessagesToNewFriends(newFriendships);
        }
        /// <summary>
        /// Picks the public key for answering the sender of a friend-info packet by splitting
        /// FromConnectionAndStation into connection, domain and station. If that station is this
        /// computer, the local feature key is used. A RelayController on localhost uses the key of
        /// the known remote station, or else the relay key from the DNS record for
        /// localhost@station. Any other sender uses the domain controller key of its domain. A
        /// failed DNS lookup abandons the reply, and the reply swaps the packet's from and to
        /// addresses.
        /// </summary>
        private void returnMyAvailabilityToRelay(OzChatAccount acc, OzPDU_U2U_FriendInfo pdu)
        {
            var pduMyAvailability = new OzPDU_U2U_AvailabilityUpdate(OzAvailabilityManagerOfClient.Instance.GetAvailability(acc.ToFriend()));

            string rsaPublicKey = null;

            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out var conn, out var domain, out var station);

            if (station == OzFeatureMyComputer.StationID)
            {
                rsaPublicKey = OzFeatureEncryption.RSAKey.PublicKey;
            }
            else if (conn == "RelayController" && domain == "localhost")
            {
                var relayStation = OzP2PRemoteStationManager.Instance.FindStation(station);

                if (relayStation != null && relayStation.PublicKey != null)
                    rsaPublicKey = relayStation.PublicKey;
                else
                {
                    // Example: a sender of RelayController@localhost@S7 with no key known for S7
                    // is looked up as localhost@S7. This is the same per-station form this class
                    // uses for local relays elsewhere.
                    domain = domain + "@" + station;
                    var domainRecord = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
                    if (domainRecord == null)
                        return;

                    rsaPublicKey = domainRecord.RelayPublicKey;
                }
            }
            else
            {
                var domainRecord = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);
                if (domainRecord == null)
                    return;

                rsaPublicKey = domainRecord.DomainControllerPublicKey;
            }

            string fromStation = pdu.ToConnectionAndStation;
            string toStation = pdu.FromConnectionAndStation;
            OzChatClient.Instance.MasterSendMessage(acc.LogSource, rsaPublicKey, fromStation, toStation, pduMyAvailability);
        }
        /// <summary>
        /// Parses each CSV availability and merges it into the client availability manager. A
        /// record that fails to parse is logged as an error and skipped, so the remaining entries
        /// are still applied.
        /// </summary>
        private void updateFriendAvailabilites(string[] Availabilities)
        {
            foreach (string avStr in Availabilities)
            {
                OzAvailability a = OzAvailability.FromCsv(avStr);

                if (a == null)
                {
                    OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Invalid availability record received: " + avStr);
                    continue;
                }

                OzAvailabilityManagerOfClient.Instance.UpdateAvailability(a, out var newStation, out var stationWentOffline);
            }
        }

        /// <summary>
        /// Starts a friendship from the account to friend. Both sides are forked and passed through
        /// ClearStationForNotLocalhost before any address is built. The request carries the
        /// initiating user's availabilities, plus the friend's when the friend's station is this
        /// computer. It is sent to domain controllers first and then to relays, and only afterwards
        /// registered locally. The method returns true with a null error message on every path.
        /// </summary>
        public override bool FriendAdd(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            OzFriend f1 = account.ToFriend().Fork();
            f1.ClearStationForNotLocalhost();

            OzFriend f2 = friend.Fork();
            f2.ClearStationForNotLocalhost();

            // avlist holds every known availability of the initiating user and is extended in
            // place below. The same list feeds both the availability packet and the friend
            // request.
            List<OzAvailability> avlist = OzAvailabilityManagerOfClient.Instance.GetAvailability(f1);

            // If the user is on our machine then the friendship requiest
            // is sent directly to his station
            if (f2.StationID == OzFeatureMyComputer.StationID)
            {
                var add = OzAvailabilityManagerOfClient.Instance.GetAvailability(f2);
                avlist.AddRange(add);
            }

            foreach (var av in avlist)
            {
                // RSA keys are refreshed for every listed availability before the list is wrapped
                // into the two packets.
                OzAvailabilityManagerOfClient.Instance.UpdateRSAKeys(av);
            }

            var pduAvailability = new OzPDU_U2U_AvailabilityUpdate(avlist);

            var pduFriendRequest = new OzPDU_U2U_FriendshipRequest(
                f1.GetIDWithNameAndType(),
                f2.GetIDWithNameAndType(),
                "Hello, I would like to add you to my friend list",
                avlist);

            // Each of the two steps removes its own duplicates, so a controller or relay shared by
            // both users gets the packets once.
            registerFriendshipInDomainController(account, f1, f2, pduFriendRequest, pduAvailability);
            registerFriendshipInRelays(account, f1, f2, pduFriendRequest, pduAvailability);

            account.registerFriendshipLocally(f1, f2);

            errorMessage = null;
            return true;
        }
        /// <summary>
        /// Sends the availability packet and then the friend request to the initiating user's
        /// domain controller, then to the friend's. The second send is skipped when both users are
        /// in the same domain. notifiedDomain carries the first domain into the target step, which
        /// also skips a repeat.
        /// </summary>
        private void registerFriendshipInDomainController(OzChatAccount account, OzFriend initiatingUser, OzFriend possibleFriend, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability)
        {
            string notifiedDomain = null;

            registerFriendshipInDomainController_OfInitiatingUser(account, initiatingUser, possibleFriend, pduFriendRequest, pduInitiatingUserAvailability, out notifiedDomain);

            if (initiatingUser.Domain == possibleFriend.Domain)
                // they are in the same domain
                return;


            registerFriendshipInDirectory_OfTargetUser(account, initiatingUser, possibleFriend, pduFriendRequest, pduInitiatingUserAvailability, ref notifiedDomain);
        }

        /// <summary>
        /// usedDomain is set before any early return, so the caller gets it even when nothing was
        /// sent. A localhost user has no domain controller, and a failed DNS lookup also sends
        /// nothing.
        /// </summary>
        private void registerFriendshipInDomainController_OfInitiatingUser(OzChatAccount account, OzFriend initiatingUser, OzFriend possibleFriend, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability, out string usedDomain)
        {
            usedDomain = initiatingUser.Domain;

            // the domain can be missing
            if (usedDomain == "localhost")
                return;

            var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(usedDomain, true);

            if (dnsRecord == null)
                return;

            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            // The controller is addressed as DomainController@domain@controller station, with the
            // station taken from the DNS record. Example: domain D with controller station S1
            // gives DomainController@D@S1.
            string toStation = "DomainController@" + usedDomain + "@" + dnsRecord.DomainControllerStationID;

            OzChatClient.Instance.MasterSendMessage(account.LogSource, dnsRecord.DomainControllerPublicKey, fromStation, toStation, pduInitiatingUserAvailability);
            OzChatClient.Instance.MasterSendMessage(account.LogSource, dnsRecord.DomainControllerPublicKey, fromStation, toStation, pduFriendRequest);
        }

        /// <summary>
        /// Mirrors the initiating-user step for the friend's domain. It returns without sending
        /// when that domain is localhost, already notified, or unknown to DNS. The ref parameter is
        /// only read here.
        /// </summary>
        private void registerFriendshipInDirectory_OfTargetUser(OzChatAccount account, OzFriend initiatingUser, OzFriend possibleFriend, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability, ref string usedDomain)
        {
            string friendDomain = possibleFriend.Domain;

            if (friendDomain == "localhost")
                return;

            // if it was already noitified
            if (usedDomain == friendDomain)
                return;

            var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(friendDomain, true);

            if (dnsRecord == null)
                return;

            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toStation = "DomainController@" + friendDomain + "@" + dnsRecord.DomainControllerStationID;

            OzChatClient.Instance.MasterSendMessage(account.LogSource, dnsRecord.DomainControllerPublicKey, fromStation, toStation, pduInitiatingUserAvailability);
            OzChatClient.Instance.MasterSendMessage(account.LogSource, dnsRecord.DomainControllerPublicKey, fromStation, toStation, pduFriendRequest);
        }
        /// <summary>
        /// Unlike the domain controller path, localhost users are not skipped here. Their relay is
        /// resolved through a per-station DNS name instead.
        /// </summary>
        private void registerFriendshipInRelays(OzChatAccount account, OzFriend initiatingUser, OzFriend possibleFriend, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability)
        {
            // may be notified in initiating user procedure
            string notifiedRelayStatoin = null;

            // The relay of a local user is looked up as localhost@station id.
            registerFriendshipInRelay_OfInitiatingUser(account, initiatingUser, possibleFriend, pduFriendRequest, pduInitiatingUserAvailability, out notifiedRelayStatoin);

            // The relay of the possible friend is only notified if it differs
            // from the relay of the initiating user.
            registerFriendshipInRelay_OfTargetUser(account, initiatingUser, possibleFriend, pduFriendRequest, pduInitiatingUserAvailability, notifiedRelayStatoin);
        }
        /// <summary>
        /// notifiedRelayStatoin stays null when the lookup fails, and the target step then compares
        /// against null.
        /// </summary>
        private void registerFriendshipInRelay_OfInitiatingUser(OzChatAccount account, OzFriend initiatingUser, OzFriend possibleFriend, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability, out string notifiedRelayStatoin)
        {
            notifiedRelayStatoin = null;
            string usedDomain = initiatingUser.Domain;

            // the domain can be missing
            if (usedDomain == "localhost")
                usedDomain = "localhost@" + initiatingUser.StationID;

            var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(usedDomain, true);

            if (dnsRecord == null)
                return;

            // The relay station ID is recorded rather than the domain, so two domains served by
            // the same relay station are sent the packets once.
            notifiedRelayStatoin = dnsRecord.RelayStationID;

            // the relay is fired by using the localhost as domain,
            // and the station id of the relay, because the client
            // can have multiple sockets, and also multiple machines
            // in a domain.
            registerFriendshipInRelay(account, dnsRecord, pduFriendRequest, pduInitiatingUserAvailability);
        }

        private void registerFriendshipInRelay_OfTargetUser(OzChatAccount account, OzFriend initiatingUser, OzFriend possibleFriend, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability, string notifiedRelayStation)
        {
            string usedDomain = possibleFriend.Domain;

            if (usedDomain == "localhost")
                usedDomain = "localhost@" + possibleFriend.StationID;

            var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(usedDomain, true);

            if (dnsRecord == null)
                return;

            // Example: if both users resolve to relay station R1, the friend's relay is not
            // contacted a second time.
            if (dnsRecord.RelayStationID == notifiedRelayStation)
                return;

            registerFriendshipInRelay(account, dnsRecord, pduFriendRequest, pduInitiatingUserAvailability);
        }

        /// <summary>
        /// Relay controllers are addressed as RelayController@localhost@relay station, for example
        /// RelayController@localhost@R2, and the packets are passed with the record's relay public
        /// key. As with domain controllers, availability is sent before the request.
        /// </summary>
        private void registerFriendshipInRelay(OzChatAccount account, OzChatDNSRecord dns, OzPDU_U2U pduFriendRequest, OzPDU_U2U pduInitiatingUserAvailability)
        {
            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toStation = "RelayController@localhost@" + dns.RelayStationID;

            OzChatClient.Instance.MasterSendMessage(account.LogSource, dns.RelayPublicKey, fromStation, toStation, pduInitiatingUserAvailability);
            OzChatClient.Instance.MasterSendMessage(account.LogSource, dns.RelayPublicKey, fromStation, toStation, pduFriendRequest);
        }

        /// <summary>
        /// The conversation ID is derived from the account and the friend. The clear packet goes
        /// through the overridable sendPDU overload that takes a friend. The method returns true
        /// with a null error message on every path.
        /// </summary>
        public override bool ClearConversation(OzChatAccount account, OzFriend f, out string errormessage)
        {
            string conversation_id = OzConversation.CreateID(account.ToFriend(), f);

            OzPDU_U2U_Conversation_Clear pdu = new OzPDU_U2U_Conversation_Clear(conversation_id, account.ToFriend(), f);

            sendPDU(account, conversation_id, f, pdu);

            errormessage = null;
            return true;
        }

        /// <summary>
        /// In this class the packet is forwarded to sendPDUDirect without consulting
        /// conversationID. Overrides may route it differently.
        /// </summary>
        protected virtual void sendPDU(OzChatAccount account, string conversationID, OzFriend friend, OzPDU_U2U pdu)
        {
            sendPDUDirect(account, friend, pdu);
        }

        /// <summary>
        /// Notifies the sender of the message about the fact, that
        /// the message was received.
        /// </summary>
        public override void NotifySenderAboutReceivedStatus(OzChatAccount account, OzMessage message)
        {
            // A null message is ignored rather than reported.
            if (message == null)
                return;

            string messageID = getMessageId(message);

            notifySenderAboutReceivedStatus(account, message, messageID);
        }
        /// <summary>
        /// A system message may carry the ID of the message it refers to in an MSGID parameter.
        /// When decoding succeeds and that parameter exists, that ID is returned. Otherwise,
        /// including when decoding yields null, the message's own ID is returned.
        /// </summary>
        private string getMessageId(OzMessage message)
        {
            if(message.IsSystemMessage())
            {
                OzMessageSystem msgSys = OzMessageSystem.Decode(message);
                if (msgSys != null && msgSys.Params.TryGetValue("MSGID", out string id))
                    return id;
            }

            return message.ID;
        }

        /// <summary>
        /// Builds a received receipt that copies the original message's from and to fields, so the
        /// receiving side can match it to the message it sent.
        /// </summary>
        private void notifySenderAboutReceivedStatus(OzChatAccount account, OzMessage message, string messageID)
        {
            OzPDU_U2U_ChatMessage_Received pdu = new OzPDU_U2U_ChatMessage_Received();
            pdu.FromConnection = message.FromConnection;
            pdu.FromConnectionAndStation = message.FromConnection + "@" + message.ToStation;
            pdu.FromStation = message.FromStation;
            pdu.FromAddress = message.FromAddress;

            pdu.ToConnection = message.ToConnection;
            pdu.ToStation = message.ToStation;
            pdu.ToConnectionAndStation = message.ToConnection + "@" + message.ToStation;
            pdu.ToAddress = message.ToAddress;

            pdu.ConversationID = message.Tags.GetTag("Conversation");
            pdu.MessageID = messageID;

            pdu.SetReceivedDate(OzDateTime.Now);

            // The account's NameAtDomain is used as both the receiving connection and the
            // receiving address, and this computer as the receiving station.
            pdu.ReceivedByConnection = account.NameAtDomain;
            pdu.ReceivedByAddress = account.NameAtDomain;
            pdu.ReceivedByStation = OzFeatureMyComputer.StationID;

            sendPDU(account, message, pdu);
        }

        /// <summary>
        /// The target friend is rebuilt from the original sender's connection, address and station,
        /// so the receipt goes back to the author of the message.
        /// </summary>
        protected virtual void sendPDU(OzChatAccount account, OzMessage message, OzPDU_U2U pdu)
        {
            OzFriend f = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            sendPDUDirect(account, f, pdu);
        }

        /// <summary>
        /// Sends one packet to every matching availability: the account's own stations other than
        /// this computer, and every station matching the friend. myself has its StationID emptied
        /// before matching, and this computer's own availability is then excluded explicitly. Each
        /// target gets the packet from ConnectionID@this station to its own ConnectionID@StationID,
        /// with that availability's RSA public key.
        /// </summary>
        private void sendPDUDirect(OzChatAccount account, OzFriend friend, OzPDU_U2U pdu)
        {
            OzFriend myself = account.ToFriend().Fork();
            myself.StationID = "";

            var friendAvs = OzAvailabilityManagerOfClient.Instance
                .Select()
                .Where(x => (x.Matches(myself) && (x.StationID != OzFeatureMyComputer.StationID)) || x.Matches(friend))
                .Query();

            foreach (OzAvailability av in friendAvs)
            {
                string fromStation = myself.ConnectionID + "@" + OzFeatureMyComputer.StationID;
                string toStation = av.ConnectionID + "@" + av.StationID;
                OzChatClient.Instance.MasterSendMessage(account.LogSource, av.RSAPublicKey, fromStation, toStation, pdu);
            }
        }

        /// <summary>
        /// Unlike the received receipt, the conversation ID here is derived from the message
        /// itself, and message.ID is sent as is, without the MSGID lookup. The viewer's connection
        /// and address come from viewedByFriend, but the viewing station is always this computer.
        /// </summary>
        public override void NotifySenderAboutViewedStatus(OzChatAccount account, OzMessage message, OzFriend viewedByFriend)
        {
            string conversation_id = OzConversation.CreateID(message);

            OzPDU_U2U_ChatMessage_Viewed pdu = new OzPDU_U2U_ChatMessage_Viewed();
            pdu.ConversationID = conversation_id;
            pdu.MessageID = message.ID;

            pdu.FromConnection = message.FromConnection;
            pdu.FromAddress = message.FromAddress;
            pdu.FromStation = message.FromStation;
            pdu.FromConnectionAndStation = message.FromConnection + "@" + message.FromStation;

            pdu.ToConnection = message.ToConnection;
            pdu.ToAddress = message.ToAddress;
            pdu.ToStation = message.ToStation;
            pdu.ToConnectionAndStation = message.ToConnection + "@" + message.ToStation;

            pdu.SetViewedDate(OzDateTime.Now);
            pdu.ViewedByConnection = viewedByFriend.ConnectionID;
            pdu.ViewedByAddress = viewedByFriend.Address;
            pdu.ViewedByStation = OzFeatureMyComputer.StationID;

            sendPDU(account, conversation_id, message, pdu);
        }

        /// <summary>
        /// The base version sends to the message's original sender through sendPDUDirect, which
        /// also reaches the account's other stations.
        /// </summary>
        protected virtual void sendPDU(OzChatAccount account, string conversationID, OzMessage message, OzPDU_U2U pdu)
        {
            OzFriend f = new OzFriend(message.FromConnection, message.FromAddress, message.FromStation);
            sendPDUDirect(account, f, pdu);
        }

        #region SendMessage

        /// <summary>
        /// Sends the message first to the account's own stations other than this one, then to every
        /// station of the friend. If nothing matches the friend and the friend has an address, the
        /// search is repeated on a fork with the address cleared, so a friend known only by
        /// connection can still be reached. When both lists are empty, nothing is sent and no error
        /// is raised.
        /// </summary>
        public override void SendMessage(OzChatAccount user, OzFriend friend, OzMessage msg)
        {
            OzFriend myself = user.ToFriend();
            myself.StationID = "";

            List<OzAvailability> myChatSockets = OzAvailabilityManagerOfClient.Instance
                .Select()
                .Where(x => (x.Matches(myself) && (x.StationID != OzFeatureMyComputer.StationID)))
                .Query();

            sendMessageToAvs(user, myChatSockets, msg);

            List<OzAvailability> friendChatSockets = OzAvailabilityManagerOfClient.Instance
                .Select()
                .Where(x => x.Matches(friend))
                .Query();

            if (friendChatSockets.Count == 0 && friend.HasAddress())
            {
                OzFriend onlyConnection = friend.Fork();
                onlyConnection.Address = "";

                friendChatSockets = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(onlyConnection)).Query();
            }

            sendMessageToAvs(user, friendChatSockets, msg);
        }

        /// <summary>
        /// For each availability, packs msg into a chat packet and sends it from NameAtDomain at
        /// this station to ConnectionID@StationID, using that availability's RSA public key.
        /// </summary>
        private void sendMessageToAvs(OzChatAccount user, List<OzAvailability> avs, OzMessage msg)
        {
            foreach (OzAvailability av in avs)
            {
                OzMessage newMsg = msg.Fork();
                newMsg.FromStation = OzFeatureMyComputer.StationID;
                newMsg.ToStation = av.StationID;

                OzPDU_U2U_ChatMessage pdu = new OzPDU_U2U_ChatMessage(msg);
                string fromStation = user.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
                string toStation = av.ConnectionID + "@" + av.StationID;
                OzChatClient.Instance.MasterSendMessage(user.LogSource, av.RSAPublicKey, fromStation, toStation, pdu);
            }
        }
        #endregion


        #region friend_del

        /// <summary>
        /// Tells every party that may hold the friendship to delete it. This covers the friend's
        /// and the account's other client stations, both domain controllers, and the relays of both
        /// domains and of each station. alreadyNotifiedRelays is shared across the client and relay
        /// steps so each target gets the request once. Client entries are stored as full
        /// ChatClient@localhost@station addresses, while relay entries are bare station IDs.
        /// </summary>
        public override bool FriendDel(OzChatAccount account, OzFriend friend, out string errorMessage)
        {
            OzFriend myself = account.ToFriend();

            List<string> alreadyNotifiedRelays = new List<string>();

            deleteFriendAtFriendsClients(account, myself, friend, alreadyNotifiedRelays);
            deleteFriendAtMyClients(account, myself, friend, alreadyNotifiedRelays);

            deleteFriendAtMyDomanController(account, myself, friend);
            deleteFriendAtFriendDomanController(account, myself, friend);

            deleteFriendAtMyDomainRelay(account, myself, friend, alreadyNotifiedRelays);
            deleteFriendAtMyHomeRelay(account, myself, friend, alreadyNotifiedRelays);
            deleteFriendAtFriendHomeRelays(account, myself, friend, alreadyNotifiedRelays);
            deleteFriendAtFriendDomainRelay(account, myself, friend, alreadyNotifiedRelays);

            errorMessage = "Not implemented";
            return true;
        }
        #region delete clients

        /// <summary>
        /// Sends a delete request to the ChatClient on localhost at each of the friend's stations
        /// other than this one. Each address is recorded, so deleteFriendAtMyClients skips any
        /// station the two users share.
        /// </summary>
        private void deleteFriendAtFriendsClients(OzChatAccount account, OzFriend myself, OzFriend friend, List<string> relayList)
        {
            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;

            foreach (OzAvailability av in OzAvailabilityManagerOfClient.Instance
                .Select().Where(x => x.Matches(friend)).Query())
            {
                if (av.StationID == OzFeatureMyComputer.StationID)
                    continue;

                string toStation = "ChatClient@localhost@" + av.StationID;

                if (relayList.Contains(toStation))
                    continue;

                OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);
                OzChatClient.Instance.MasterSendMessage(account.LogSource, av.RSAPublicKey, fromStation, toStation, pdu);
                relayList.Add(toStation);
            }
        }
        /// <summary>
        /// Does the same for the account's own stations. A station already reached as one of the
        /// friend's stations is skipped through relayList.
        /// </summary>
        private void deleteFriendAtMyClients(OzChatAccount account, OzFriend myself, OzFriend friend, List<string> relayList)
        {
            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;

            foreach (OzAvailability av in OzAvailabilityManagerOfClient.Instance
                .Select().Where(x => x.Matches(myself)).Query())
            {
                if (av.StationID == OzFeatureMyComputer.StationID)
                    continue;

                string toStation = "ChatClient@localhost@" + av.StationID;

                if (relayList.Contains(toStation))
                    continue;

                OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);
                OzChatClient.Instance.MasterSendMessage(account.LogSource, av.RSAPublicKey, fromStation, toStation, pdu);
                relayList.Add(toStation);
            }
        }
        #endregion
        #region DomainController
        /// <summary>
        /// Skipped when the friend is on localhost. Otherwise the request goes to the account's own
        /// domain controller, provided its domain resolves.
        /// </summary>
        private void deleteFriendAtMyDomanController(OzChatAccount account, OzFriend myself, OzFriend friend)
        {
            if (friend.Domain == "localhost")
                return;

            OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);

            var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(myself.Domain, true);

            if (dnsRecord == null)
                return;

            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toStation = "DomainController@" + myself.Domain + "@" + dnsRecord.DomainControllerStationID;

            OzChatClient.Instance.MasterSendMessage(account.LogSource, dnsRecord.DomainControllerPublicKey, fromStation, toStation, pdu);
        }
        /// <summary>
        /// Needed only when the friend is in a different, non-localhost domain, because a shared
        /// domain was covered by the previous step.
        /// </summary>
        private void deleteFriendAtFriendDomanController(OzChatAccount account, OzFriend myself, OzFriend friend)
        {
            if (friend.Domain == "localhost")
                return;

            if(friend.Domain == myself.Domain)
                return;

            OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);

            var dnsRecord = OzChatDNSClient.Instance.LookupDNSRecord(friend.Domain, true);

            if (dnsRecord == null)
                return;

            string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
            string toStation = "DomainController@" + friend.Domain + "@" + dnsRecord.DomainControllerStationID;

            OzChatClient.Instance.MasterSendMessage(account.LogSource, dnsRecord.DomainControllerPublicKey, fromStation, toStation, pdu);
        }
        #endregion
        #region Relays

        /// <summary>
        /// For each of the account's stations, asks the relay manager for the relay of localhost at
        /// that station and sends the request to any relay not yet notified. A station with a null
        /// relay list is skipped.
        /// </summary>
        private void deleteFriendAtMyHomeRelay(OzChatAccount account, OzFriend myself, OzFriend friend, List<string> alreadyNotifiedRelays)
        {
            foreach (OzAvailability av in OzAvailabilityManagerOfClient.Instance
                .Select().Where(x => x.Matches(myself)).Query())
            {
                OzRelayManager.Instance.LookupRelay("localhost", av.StationID, out var relays, out _, out _);

                if (relays == null)
                    continue;

                OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);

                sendPDUToRelays(account, pdu, relays, alreadyNotifiedRelays);
            }
        }
        /// <summary>
        /// Same as deleteFriendAtMyHomeRelay, but walks the friend's stations.
        /// </summary>
        private void deleteFriendAtFriendHomeRelays(OzChatAccount account, OzFriend myself, OzFriend friend, List<string> alreadyNotifiedRelays)
        {
            foreach (OzAvailability av in OzAvailabilityManagerOfClient.Instance
               .Select().Where(x => x.Matches(friend)).Query())
            {
                OzRelayManager.Instance.LookupRelay("localhost", av.StationID, out var relays, out _, out _);

                if (relays == null)
                    continue;

                OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);

                sendPDUToRelays(account, pdu, relays, alreadyNotifiedRelays);
            }
        }
        /// <summary>
        /// Relays of the account's own domain are looked up with a null station. A localhost
        /// account has no domain relay, and sendPDUToRelays accepts a null or empty list.
        /// </summary>
        private void deleteFriendAtMyDomainRelay(OzChatAccount account, OzFriend myself, OzFriend friend, List<string> alreadyNotifiedRelays)
        {
            if (myself.Domain == "localhost")
                return;

            OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);

            OzRelayManager.Instance.LookupRelay(myself.Domain, null, out var relays, out _, out _);

            sendPDUToRelays(account, pdu, relays, alreadyNotifiedRelays);
        }
        /// <summary>
        /// Uses LookupRelaysForDomain for the friend's domain rather than LookupRelay.
        /// </summary>
        private void deleteFriendAtFriendDomainRelay(OzChatAccount account, OzFriend myself, OzFriend friend, List<string> alreadyNotifiedRelays)
        {
            string domain = friend.Domain;

            if (domain == "localhost")
                return;

            OzPDU_U2U_FriendshipDeleteRequest pdu = new OzPDU_U2U_FriendshipDeleteRequest(myself.ID, friend.ID);

            var relays = OzRelayManager.Instance.LookupRelaysForDomain(domain);

            sendPDUToRelays(account, pdu, relays, alreadyNotifiedRelays);
        }
        /// <summary>
        /// Addresses each relay as RelayController@localhost@station with that relay's own public
        /// key. Station IDs are skipped and then recorded, so later relay steps in FriendDel do not
        /// resend. Example: relays R1 and R2, with R1 already listed, send one message, to R2, and
        /// leave both listed.
        /// </summary>
        private void sendPDUToRelays(OzChatAccount account, OzPDU_U2U pdu, List<OzP2PRemoteStation> relays, List<string> alreadyNotifiedRelays)
        {
            if (relays == null || relays.Count == 0)
                return;

            foreach (var r in relays)
            {
                if (alreadyNotifiedRelays.Contains(r.StationID))
                    continue;

                string fromStation = account.NameAtDomain + "@" + OzFeatureMyComputer.StationID;
                string toStation = "RelayController@localhost@" + r.StationID;
                OzChatClient.Instance.MasterSendMessage(account.LogSource, r.PublicKey, fromStation, toStation, pdu);

                alreadyNotifiedRelays.Add(r.StationID);
            }
        }
        #endregion
        #endregion

        #region FriendList

        public override bool FriendList(OzChatAccount account, out List<OzFriend> friends, out List<OzAvailability> friendAvailabilities, out string errorMessage)
        {
            errorMessage = "Not implemented";
            friends = null;
            friendAvailabilities = null;

            return true;
        }
        #endregion

        #region FriendSearch

        public override bool FriendSearch(OzChatAccount account, string search, out List<OzFriend> friends, out string errorMessage)
        {
            errorMessage = "Not implemented";
            friends = null;
            return true;
        }
        #endregion

        #region GoAvailbale/GoUnavailbale

        /// <summary>
        /// Finds or creates this account's availability record in the client manager, marks it
        /// connected and pushes the change to relays. Returns true with a null error message.
        /// </summary>
        public override bool GoAvailable(OzChatAccount account, out string errorMessage)
        {
            OzAvailability mySocket = new OzAvailability(account);
            OzAvailability myAvailability =
                OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(mySocket, out _);

            myAvailability.SetConnected();

            notifyFriendsAboutAvailabilityUpdate(account, myAvailability);

            errorMessage = null;
            return true;
        }
        /// <summary>
        /// Same as GoAvailable, but marks the record disconnected, so relays learn that this
        /// station went away.
        /// </summary>
        public override bool GoUnAvailable(OzChatAccount account, out string errorMessage)
        {
            OzAvailability mySocket = new OzAvailability(account);
            OzAvailability myAvailability =
                OzAvailabilityManagerOfClient.Instance.FindOrCreateAvailability(mySocket, out _);

            myAvailability.SetDisconnected();

            notifyFriendsAboutAvailabilityUpdate(account, myAvailability);

            errorMessage = null;
            return true;
        }
        /// <summary>
        /// Fetches the account's friendships from the friendship manager, so the relays serving the
        /// friends' stations are told as well as the account's own.
        /// </summary>
        private void notifyFriendsAboutAvailabilityUpdate(OzChatAccount account, OzAvailability av)
        {
            OzFriend f = av.GetFriend();

            var friendships = OzFriendshipManagerOfClient.Instance.GetFriendshipsOf(f);

            notifyNeworkFriendsAboutAvailabilityUpdate(account, av, f, friendships);
        }
        /// <summary>
        /// The home relay is notified first. notifiedRelays is shared with the friends' step, so a
        /// relay that serves both gets the update once.
        /// </summary>
        private void notifyNeworkFriendsAboutAvailabilityUpdate(OzChatAccount account, OzAvailability av, OzFriend f, List<OzFriendship> friendships)
        {
            // p2p services are disabled
            if (!OzFeatureP2P.ServicesStarted)
                return;

            List<string> notifiedRelays = new List<string>();

            notifyMyHomeRelay(account, av, notifiedRelays);

            if (friendships != null && friendships.Count > 0)
                notifyRelaysOfFriends(account, av, f, friendships, notifiedRelays);
        }
        private void notifyMyHomeRelay(OzChatAccount account, OzAvailability av, List<string> notifiedRelays)
        {
            // we do not need to notify our own relay, if they are not needed to use as a proxy
            if (OzRelayManager.Instance.IsHomeRelayDisabled)
                return;

            // a station only has a relay if it accepts incomming connections.
            // for this purpose the relay station is the station itself.
            string domain = av.Domain;

            // Example: a localhost account on station S3 is looked up as localhost@S3.
            if (domain == "localhost")
                domain = "localhost@" + OzFeatureMyComputer.StationID;

            notifyRelaysAboutAvailability(account, av, domain, notifiedRelays);
        }
        /// <summary>
        /// For each friendship, the other party is taken and each of its known stations is mapped
        /// to a DNS name: localhost@station for local users, the domain otherwise. Friends with no
        /// known availability cause no lookups.
        /// </summary>
        private void notifyRelaysOfFriends(OzChatAccount account, OzAvailability av, OzFriend f, List<OzFriendship> friendships, List<string> notifiedRelays)
        {
            foreach (OzFriendship fs in friendships)
            {
                OzFriend friend = fs.OtherFriend(f);

                var avs = OzAvailabilityManagerOfClient.Instance.Select().Where(x => x.Matches(friend)).Query();

                foreach (var friendSocket in avs)
                {
                    // a station only has a relay if it accepts incomming connections.
                    // for this purpose the relay station is the station itself.

                    string domain = "";
                    if (friendSocket.Domain == "localhost")
                        domain = "localhost@" + friendSocket.StationID;
                    else
                        domain = friendSocket.Domain;

                    notifyRelaysAboutAvailability(account, av, domain, notifiedRelays);
                }
            }
        }
        /// <summary>
        /// Each relay listed in the domain's DNS record is handled once per update. Its ID is added
        /// to notifiedRelays after notifyRelay runs, even when notifyRelay found it offline, so it
        /// is not tried again for another domain. A failed lookup sends nothing.
        /// </summary>
        private void notifyRelaysAboutAvailability(OzChatAccount account, OzAvailability av, string domain, List<string> notifiedRelays)
        {
            // lookup relays

            OzChatDNSRecord dns = OzChatDNSClient.Instance.LookupDNSRecord(domain, true);

            if (dns == null)
                return;

            foreach (var r in dns.RelaysCopy)
            {
                if (notifiedRelays.Contains(r.RelayStationID))
                    continue;

                notifyRelay(account, av, r);
                notifiedRelays.Add(r.RelayStationID);
            }
        }
        /// <summary>
        /// Sends the update only when the relay station is known and connectable. The sender is
        /// OzChatClient.Instance.ID at this station rather than the account name used elsewhere,
        /// and the target is RelayController@localhost@relay, with the relay's public key.
        /// </summary>
        private void notifyRelay(OzChatAccount account, OzAvailability av, OzChatDNSRecordRelay relay)
        {
            if (!isRelayOnline(relay.RelayStationID))
                return;

            OzPDU_U2U_AvailabilityUpdate update = new OzPDU_U2U_AvailabilityUpdate(av);

            OzChatClient.Instance.MasterSendMessage(
                account.LogSource,
                relay.RelayPublicKey,
                OzChatClient.Instance.ID
                    +
                    "@" + OzFeatureMyComputer.StationID,

                    "RelayController@localhost@" + relay.RelayStationID,
                    update);
        }
        /// <summary>
        /// Returns false for an unknown station or for one whose ConnectionState is 0.
        /// IsConnectionRequestedByMe is set on every known station before that test, including
        /// stations then reported as offline.
        /// </summary>
        private bool isRelayOnline(string stationID)
        {
            var st = OzP2PRemoteStationManager.Instance.FindStation(stationID);
            if (st == null)
                return false;

            st.IsConnectionRequestedByMe = true;

            // if the station is temporarily not connectable, we will just not notify the relay
            if (st.ConnectionState == 0)
                return false;

            return true;
        }
        #endregion

        #region P2P sync
        /// <summary>
        /// Dispatches an incoming packet by its Command string and returns true for the seven
        /// commands handled here. Unknown commands return false, and a null packet is logged at
        /// debug level and also returns false. Each case casts to the expected packet type, so the
        /// runtime type has to match the command or the cast throws InvalidCastException.
        /// </summary>
        public bool HandleP2PMessageReceived(OzChatAccount acc, OzPDU_U2U pdu)
        {
            // wrong pdu error
            if (pdu == null)
            {
                OzLogger.Log(acc.LogSource, LogLevel.Debug, "Message dropped, because the message content is not an OzPDU_U2U.");
                return false;
            }

            switch (pdu.Command)
            {
                case "fc2dbff5-7670-4833-ae37-331486089522":
                    processFromDomainController_LoginResponse(acc, (OzPDU_U2U_LoginResponse)pdu);
                    return true;
                case "70f6dabc-2603-4bd3-8faf-51ccce5f14e5":
                    acc.processFromDirectory_FriendSearchResponse((OzPDU_U2U_FriendSearchResponse)pdu);
                    return true;
                case "9384ab7d-6077-4f68-8de8-b76956cbfb45":
                    process_FriendInfo(acc, (OzPDU_U2U_FriendInfo)pdu);
                    return true;
                case "d51afe5d-8111-4f50-baa9-d27bc0b4ffe4":
                    acc.processFromUser_ChatMessage((OzPDU_U2U_ChatMessage)pdu, true);
                    return true;
                case "f31da9fc-da99-4710-a307-99d2382074b7":
                    acc.processFromUser_ChatMessage_Received((OzPDU_U2U_ChatMessage_Received)pdu);
                    return true;
                case "03d20124-91db-41a0-b8a9-a0aa8317745f":
                    acc.processFromUser_ChatMessage_Viewed((OzPDU_U2U_ChatMessage_Viewed)pdu);
                    return true;
                case "f0b35322-297d-4325-b9db-03f98890b10b":
                    acc.processFromUser_Conversation_Clear((OzPDU_U2U_Conversation_Clear)pdu);
                    return true;
            }

            return false;
        }
        #endregion


        #region vNetwork
        /// <summary>
        /// Readiness is tracked per domain by the domain manager, so every account in one domain
        /// gets the same answer.
        /// </summary>
        public override bool IsNetworkConnected(OzChatAccount account)
        {
            string domain = account.Domain;
            return OzChatDomainManager.Instance.IsDomainConnectionReady(domain);
        }
        /// <summary>
        /// Delegates to the domain manager for the account's domain and returns its result.
        /// </summary>
        public override bool ConnectNetwork(OzChatAccount account)
        {
            string domain = account.Domain;
            return OzChatDomainManager.Instance.Connect(domain);
        }
        /// <summary>
        /// Drops the cached DNS record for the domain and looks it up again with the second
        /// argument false. Any exception from either call is logged instead of propagated.
        /// </summary>
        public override void ResetNetwork(OzChatAccount account)
        {
            string domain = account.Domain;
            try
            {
                // we reset the dns cache here and look up for the domain record again
                OzChatDNSClient.Instance.RemoveDomainFromDownloadCache(domain);
                OzChatDNSClient.Instance.LookupDNSRecord(domain, false);
            }
            catch (Exception e)
            {
                OzLogger.Log(OzFeatureP2P.Instance.LogSource, LogLevel.Error, "Error while performing DNS lookup in Chataccount/LoginTimeout. " + e.Message);
            }
        }
        /// <summary>
        /// Called from Initialize. Each further call would attach the handlers again, so every
        /// event would then be handled more than once.
        /// </summary>
        private void subscribeForDomainEvents()
        {
            OzChatDomainManager.Instance.OnDomainConnectionEstablished += Instance_OnDomainConnectionEstablished;
            OzChatDomainManager.Instance.OnDomainConnectionLost += Instance_OnDomainConnectionLost;
        }
        /// <summary>
        /// Item1 is the domain and Item2 the reason. The lost event is raised first, then a fresh
        /// DNS lookup of that domain is started with the second argument false.
        /// </summary>
        private void Instance_OnDomainConnectionLost(object sender, OzEventArgs<string, string> e)
        {
            string domain = e.Item1;
            string reason = e.Item2;
            CallOnNetworkConnection_Lost(domain, reason);
            OzChatDNSClient.Instance.LookupDNSRecord(domain, false);
        }
        private void Instance_OnDomainConnectionEstablished(object sender, OzEventArgs<string> e)
        {
            CallOnNetworkConnection_Established(e.Item);
        }
        /// <summary>
        /// Creates the authentication provider, DNS client, friendship manager and chat client
        /// before the event handlers are attached.
        /// </summary>
        public override void Initialize()
        {
            OzAuthenticationProviderP2PClassic.CreateInstance();
            OzChatDNSClient.CreateInstance();
            OzFriendshipManagerOfClient.CreateInstance();
            OzChatClient.CreateInstance();
            subscribeForDomainEvents();

            // The P2P feature is switched to client mode last, after the singletons exist and the
            // domain event handlers are in place.
            OzFeatureP2P.Instance.UpgradeToClient();
        }
        #endregion
    }
}
