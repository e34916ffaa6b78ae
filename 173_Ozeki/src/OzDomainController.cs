/*
 * Serves as the directory service for one chat domain. Each domain gets one instance, stored in
 * the connection manager under "DomainController@<domain>". Incoming peer PDUs arrive through
 * OnP2PMessageReceived and are dispatched by command string to handlers for login, availability
 * updates, friend search, friendship creation and deletion, and station registration. Those
 * handlers read and write the relay-side friend, friendship, availability and registered-station
 * managers, and reply through sendResponse. On connect, SetupRelayConnection registers the
 * controller with the domain's relay, either in-process or by message, and _relayRegistrationSent
 * prevents duplicate registrations until a relay failure resets it. The class also builds admin
 * tabs filtered to its own domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Only _serverID is a DataMember, so after deserialization the Server reference is rebuilt
    /// lazily from that ID. Implementing IOzP2PMessageEndpoint is what routes peer messages into
    /// OnP2PMessageReceived.
    /// </summary>
    [OzA_NiceTypeName("Domain controller", ShortName = "Directory")]
    [OzA_Description(@"The domain controller maintains a list of your chat users. It can store users locally, or it can 
        communicate with an SQL database or an LDAP server. When a user tries to login to your chat network, it's authentication 
        request will be served by this directory server.")]
    [OzA_Icon(DirectoryServer_icon)]
    [DataContract(Name = "OzDomainController", Namespace = "Ozeki")]
    public class OzDomainController : OzChatService, IOzP2PMessageEndpoint
    {
        /// <summary>
        /// Becomes true as soon as a relay registration PDU is sent. It goes back to false in three
        /// cases: in SetupRelayConnection, when the relay connection is lost, or when registration
        /// fails for this domain's relay station. The next success event can then register again.
        /// </summary>
        private bool _relayRegistrationSent = false;

        public const string DirectoryServer_icon = "directory_server.svg";

        /// <summary>
        /// The persisted link to the chat server. The Server getter resolves it through
        /// OzSrvManager on first use.
        /// </summary>
        [DataMember]
        public string _serverID;

        /// <summary>
        /// Cache for Server. It is null after load until the getter fills it from _serverID.
        /// </summary>
        private OzSrvChat _server;
        /// <summary>
        /// Appends to result the local connections in this domain that are visible and ready for
        /// friendship. The controller itself reports SystemUsersOnly and IsReadyForFriendship
        /// false, so the Where clause never returns it.
        /// </summary>
        public void findFriends_LocalFriends(string SearchQuery, List<OzFriend> result)
        {
            List<OzC> localFriends = OzConnectionManager.Instance
                .Select()
                .Where(x => x.Domain == this.Domain && x.GetVisiblity() == OzVisibility.Visible && x.IsReadyForFriendship())
                .Query();

            // With no local candidates, result is left exactly as the registered-list pass
            // produced it.
            if (localFriends.Count == 0) return;

            localFriends
                .OrderBy(x => x.ID);
            foreach (var friend in localFriends)
            {
                // Connection IDs beginning with "guest@" are never offered as search results.
                if (friend.ID.StartsWith("guest@")) continue;
                OzFriend f = OzFriend.CreateFromC(friend);
                if (!OzFriendSearchHost.SearchMatchFriend(SearchQuery, f)) continue;
                // Passing "localhost" as the domain argument means a candidate already present in
                // result (for example from the registered-friend pass) is not added a second time.
                if (OzFriendSearchHost.FriendIsInResultSet(f, "localhost", result)) continue;
                // The candidate is also skipped when it has an account power whose black list
                // reports the friend built from it.
                if (friend.PowerHost.HasPower<OzPowerAccount>() &&
                    friend.PowerHost.GetPower<OzPowerAccount>().Account.IsOnBlackList(f))
                {
                    continue;
                }
                result.Add(f);
            }
        }
        /// <summary>
        /// Echoes the request's ID, username and domain so the client can match the reply. Failure
        /// paths pass null for rsaPrivateKey, so only a successful login carries a private key. The
        /// reply goes to the requesting station, using the RSA public key that came in the request.
        /// </summary>
        private void sendLoginResponse(OzPDU_U2U_LoginRequest pduLoginRequest, OzAuthenticationStatus authResult, string errorMessage, string rsaPrivateKey)
        {
            OzPDU_U2U_LoginResponse pdu = new OzPDU_U2U_LoginResponse();
            pdu.RequestID = pduLoginRequest.ID;
            pdu.Username = pduLoginRequest.Username;
            pdu.Domain = pduLoginRequest.Domain;
            pdu.SetResult(authResult);
            pdu.ErrorMessage = errorMessage;
            pdu.RSAPrivateKey = rsaPrivateKey;
            sendResponse(pduLoginRequest.RSAPublicKey, pduLoginRequest.FromConnectionAndStation, pdu);
        }

        /// <summary>
        /// Paired with unSubscribeFromRelayRegistrationEvents, which PerformDisconnect calls. The
        /// events are raised for every relay, so each handler filters by this domain's relay
        /// station.
        /// </summary>
        private void subscribeForRelayRegistrationEvents()
        {
            OzChatClient.Instance.OnRelayRegistrationSuccess += Instance_OnRelayRegistrationSuccess;
            OzChatClient.Instance.OnRelayRegistrationFailed += Instance_OnRelayRegistrationFailed;
            OzRelayManager.Instance.OnRelayConnectionLost += Instance_OnRelayConnectionLost;
        }

        private void unSubscribeFromRelayRegistrationEvents()
        {
            OzChatClient.Instance.OnRelayRegistrationSuccess -= Instance_OnRelayRegistrationSuccess;
            OzChatClient.Instance.OnRelayRegistrationFailed -= Instance_OnRelayRegistrationFailed;
            OzRelayManager.Instance.OnRelayConnectionLost -= Instance_OnRelayConnectionLost;
        }

        /// <summary>
        /// The lost connection belongs to this domain only when its station ID equals the
        /// RelayStationID in the domain's DNS record. Other relays are ignored.
        /// </summary>
        void Instance_OnRelayConnectionLost(object sender, OzEventArgs<string> e)
        {
            if (OzChatDNSClient.Instance.LookupDNSRecord(Domain, true).RelayStationID != e.Item)
                return;
            _relayRegistrationSent = false;
        }

        /// <summary>
        /// A failed registration at this domain's relay clears the flag, so the next success event
        /// will send the registration again.
        /// </summary>
        void Instance_OnRelayRegistrationFailed(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            if (OzChatDNSClient.Instance.LookupDNSRecord(Domain, true).RelayStationID != e.Item.StationID)
                return;
            _relayRegistrationSent = false;
        }

        /// <summary>
        /// Success at this domain's relay triggers registration. Because of the flag check inside
        /// registerDomainControllerInRelay, repeated success events send at most one PDU until the
        /// flag is reset.
        /// </summary>
        void Instance_OnRelayRegistrationSuccess(object sender, OzEventArgs<OzP2PRemoteStation> e)
        {
            if (OzChatDNSClient.Instance.LookupDNSRecord(Domain, true).RelayStationID != e.Item.StationID) return;
            registerDomainControllerInRelay();
        }

        private void registerDomainControllerInRelay()
        {
            // The flag is set before any lookup or send, so re-entrant or repeated calls return
            // immediately.
            if (_relayRegistrationSent) return;
            _relayRegistrationSent = true;

            OzLogger.Log(LogSource, LogLevel.Information, "Registering domain controller of " + Domain + " in relay.");

            OzPDU_U2U_DomainControllerRegistrationInRelay pdu = new OzPDU_U2U_DomainControllerRegistrationInRelay(Domain, OzFeatureEncryption.RSAKey.PublicKey);
            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(Domain, true);

            if (record == null)
            {
                OzLogger.Log(OzFeatureP2P.Instance.M.LogSource, LogLevel.Warning, "Cannot send message to relay of domain '" + Domain + "'. Domain does not exist. " + pdu.ToString());
                return;
            }

            string relayStationID = record.RelayStationID;
            string from = "ChatClient@" + Domain + "@" + OzFeatureMyComputer.StationID;
            string to = "RelayController@" + record.Name + "@" + relayStationID;
            string toRsaPublicKey = record.RelayPublicKey;

            // When this machine is itself the relay and the DNS record holds a different relay
            // key, the record is updated with the local public key before sending.
            if (OzFeatureMyComputer.StationID == relayStationID)
            {
                if (OzFeatureEncryption.RSAKey.PublicKey != toRsaPublicKey)
                {
                    record.UpdateRelayPublicKey(OzFeatureMyComputer.StationID, OzFeatureEncryption.RSAKey.PublicKey);
                }
            }

            // Reads record.RelayPublicKey again rather than toRsaPublicKey, so the message picks
            // up a key just updated above.
            OzChatClient.Instance
                .MasterSendMessage
                (LogSourceChat, record.RelayPublicKey,
                from, to, pdu);
        }

        /// <summary>
        /// The prefix used for this service's name.
        /// </summary>
        public override string ServiceNamePrefix
        {
            get { return "DomainController"; }
        }

        /// <summary>
        /// The getter caches the first resolution. The setter keeps _serverID and the cached
        /// reference in step, so the ID that gets persisted always names the server in use.
        /// </summary>
        public OzSrvChat Server
        {
            get
            {
                return _server ?? (_server = OzSrvManager.Instance[_serverID] as OzSrvChat);
            }

            set
            {
                _serverID = value.ID;
                _server = value;
            }
        }

        /// <summary>
        /// Returns "localhost" when Server resolves to null, for example when the saved server ID
        /// no longer matches a server object.
        /// </summary>
        [OzA_Details_ControlTable("Domain", Section = "Identification")]
        [OzA_List("Domain name")]
        public override string Domain
        {
            get
            {
                if (Server == null)
                {
                    return "localhost";
                }
                else
                {
                    return Server.Domain;
                }
            }
        }

        /// <summary>
        /// Reads Server.Domain directly, so unlike Domain there is no "localhost" fallback here.
        /// </summary>
        public string LocalUserID
        {
            get
            {
                return GetLocalUserID(Server.Domain);
            }
        }

        public static string GetLocalUserID(string domain)
        {
            return "DomainController@" + domain;
        }
        /// <summary>
        /// Get-or-create keyed by the domain's local user ID. A new instance is added to the
        /// connection manager, so later GetInstance and Instance(domain) calls for that domain
        /// return the same object.
        /// </summary>
        public static OzDomainController GetInstance(OzSrvChat server)
        {
            string localUserId = GetLocalUserID(server.Domain);

            if (OzConnectionManager.Instance.ContainsKey(localUserId))
            {
                return (OzDomainController)OzConnectionManager.Instance[localUserId];
            }

            OzDomainController pdc = new OzDomainController(localUserId, server);
            // ID is set to the same key that ContainsKey checks, so the next lookup finds this
            // instance.
            pdc.ID = localUserId;
            OzConnectionManager.Instance.Add(pdc);
            return pdc;
        }

        /// <summary>
        /// Private, so instances come only from GetInstance, which also registers them.
        /// </summary>
        private OzDomainController(string localname, OzSrvChat server)
            : base(localname)
        {
            this.Server = server;
        }
        /// <summary>
        /// Points the log source at the P2P feature's source, then opens the chat log file that
        /// OnP2PMessageReceived and the Network tab use.
        /// </summary>
        protected override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            M.LogSource = OzFeatureP2P.Instance.LogSource;
            InitLogFileForChat();
            OzLogger.Log(LogSourceChat, LogLevel.Information, "----------------- Boot ----------------");
        }


        /// <summary>
        /// Looks up an existing controller by domain through the same key format. It does not
        /// create one.
        /// </summary>
        public static OzDomainController Instance(string domain)
        {

            string localUserId = GetLocalUserID(domain);
            return (OzDomainController)OzConnectionManager.Instance[localUserId];
        }

        /// <summary>
        /// The station is this machine's. Every domain controller hosted here reports the same
        /// value.
        /// </summary>
        [OzA_Details_ControlTable("ID", Section = "Identification")]
        public string StationID
        {
            get
            {
                return OzFeatureMyComputer.StationID;
            }
        }

        /// <summary>
        /// Gives an empty string when the server's config has no domain authentication provider.
        /// </summary>
        [OzA_Details_ControlTable("Authentication", Section = "Identification")]
        public string Authentication
        {
            get
            {
                OzAuthenticationProvider ap = Server.Config.DomainAuthProvider;
                if (ap == null)
                {
                    return "";
                }
                else
                {
                    return ap.Name.ToString();
                }

            }
        }
        /// <summary>
        /// The control table is always empty. The details are exposed through the attributed
        /// properties and the tabs.
        /// </summary>
        public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            return new List<OzControlTableItem>();
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var ret = new List<OzProvidedTabPage>();
            AddTabsToList(ret);
            return ret;
        }

        /// <summary>
        /// Tabs appear in the order they are added. CreateTab_AvailabilityLog is not part of this
        /// list.
        /// </summary>
        public void AddTabsToList(List<OzProvidedTabPage> ret)
        {
            ret.Add(CreateTab_Events());
            ret.Add(CreateTab_Network());
            ret.Add(CreateTab_RelevantStationsGrid());
            ret.Add(CreateTab_RelevantUserGrid());
            ret.Add(CreateTab_Availabilities());
            ret.Add(CreateTab_Friendships());
            ret.Add(CreateTab_Friends());
        }

        public OzProvidedTabPage CreateTab_Events()
        {
            return OzGPC_EntityDetails.createTab_Events(this);
        }

        /// <summary>
        /// A station is relevant, if it has at least one friend in its friends list (which is the 'AuthorizedFriend')
        /// </summary>
        /// <returns>Gridview control</returns>
        public OzProvidedTabPage CreateTab_RelevantStationsGrid()
        {
            OzEntityDescription ed = OzEntityDescription<OzRegisteredStationInDirectory>.Get;

            // The filter delegates to isStationRelevantForDomain, which tests only FriendCount.
            // Every registered station with at least one friend is therefore listed.
            var gpc = new OzGPC_Grid<OzRegisteredStationInDirectory>(
                OzRegisteredStationInDomainControllerManager.Instance,
                ed,
                s => isStationRelevantForDomain(s));
            gpc.Display.SetTitleLabel("Stations in domain " + this.Domain);

            return new OzProvidedTabPage("Stations", gpc, "", OzVisibility.Guest, "OzBlueControlButton OzControlButton", false);
        }

        private bool isStationRelevantForDomain(OzRegisteredStationInDirectory s)
        {
            return s.FriendCount() > 0;
        }

        public OzProvidedTabPage CreateTab_RelevantUserGrid()
        {
            OzEntityDescription ed = OzEntityDescription<OzUser>.Get;
            // Lists OzUser connections whose domain equals this controller's domain. The
            // controller is excluded explicitly.
            var gpc = new OzGPC_Grid<OzC>(
                OzConnectionManager.Instance,
                ed,
                x => (x is OzUser) && x.Domain == this.Domain && x != this);
            gpc.Display.SetTitleLabel("Users in domain " + this.Domain);

            return new OzProvidedTabPage("Users", gpc, "", OzVisibility.Guest, "OzBlueControlButton OzControlButton", false);
        }

        public OzProvidedTabPage CreateTab_Availabilities()
        {
            // The manager's admin view is cast to a grid-with-filter, and its default filter is
            // then narrowed to this domain.
            OzGPC_GWF<OzAvailability> gpc =
                OzAvailabilityManagerOfDomainController.Instance
                .Admin() as OzGPC_GWF<OzAvailability>;
            gpc.Grid.Filter.Default = x => x.Domain == this.Domain || x.Domain == this.Domain;
            return new OzProvidedTabPage("Availabilities", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }
        public OzProvidedTabPage CreateTab_AvailabilityLog()
        {
            // A log entry belongs to this domain when the domain part of its ConnectionID equals
            // Domain.
            OzGPC_ItemManagerView<OzAvailabilityLog> gpc
                = new OzGPC_ItemManagerView<OzAvailabilityLog>(
                OzAvailabilityLogManager.Instance,
                 x => CyneTraStrings.GetDomain(x.ConnectionID) == this.Domain
               );
            return new OzProvidedTabPage("Availability", gpc, "", OzVisibility.Guest, "OzBlueControlButton OzControlButton", false);
        }

        public OzProvidedTabPage CreateTab_Network()
        {
            // Shows LogSourceChat, the source every inbound PDU and outbound message is logged to.
            OzGPC_Logviewer gpc
                = new OzGPC_Logviewer(LogSourceChat);
            return new OzProvidedTabPage("Network", gpc, "events.svg", OzVisibility.Guest, "OzBlueControlButton OzControlButton", false);
        }

        public OzProvidedTabPage CreateTab_Friendships()
        {
            OzGPC_GWF<OzFriendship> gpc =
                OzFriendshipManagerOfRelay.Instance
                .Admin() as OzGPC_GWF<OzFriendship>;
            // A friendship is shown when either side belongs to this domain.
            gpc.Grid.Filter.Default = x => x.Friend1.Domain == this.Domain || x.Friend2.Domain == this.Domain;
            return new OzProvidedTabPage("Friendships", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }
        public OzProvidedTabPage CreateTab_Friends()
        {
            OzGPC_GWF<OzFriend> gpc =
                OzFriendManagerOfRelay.Instance
                .Admin() as OzGPC_GWF<OzFriend>;
            // Only friends whose Domain equals this controller's domain are shown.
            gpc.Grid.Filter.Default = x => x.Domain == this.Domain;
            return new OzProvidedTabPage("Friends", gpc, "events.svg", OzVisibility.Visible, "OzBlueControlButton OzControlButton", false);
        }

        /// <summary>
        /// Logs the PDU, then picks a handler by Command. Unknown commands fall through to default
        /// and are ignored. Any exception from a handler, including an InvalidCastException when
        /// the command and PDU type disagree, is logged and swallowed. The method always returns
        /// true.
        /// </summary>
        public bool OnP2PMessageReceived(OzPDU_U2U pdu)
        {
            string msg = "--> Received: " + pdu.ToString() + "\r\nFrom: '" + pdu.FromConnectionAndStation + "'\r\nTo: '" + pdu.ToConnectionAndStation + "'";
            OzLogger.Log(LogSourceChat, LogLevel.Information, "   ", msg, true, false);
            string username, domain, station;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out username, out domain, out station);
            try
            {
                switch (pdu.Command)
                {
                    // Each fixed command identifier selects one handler, and the PDU is cast to
                    // that handler's type.
                    case "5707159c-447f-4599-8035-1a24d400a617":
                        processFromUser_LoginRequest((OzPDU_U2U_LoginRequest)pdu);
                        break;
                    case "0dd10aa8-f755-447b-bf88-2b24e70bc4f9":
                        processFromUser_AvailabilityUpdate((OzPDU_U2U_AvailabilityUpdate)pdu);
                        break;
                    case "c8c81f69-1f41-4ce4-86b9-a6132fcf087e":
                        processFromUser_FriendSearchRequest((OzPDU_U2U_FriendSearchRequest)pdu);
                        break;
                    case "7318499b-0e63-401d-a5ca-c423d54bf67d":
                        processFromUser_FriendshipRequest((OzPDU_U2U_FriendshipRequest)pdu);
                        break;
                    case "edd3d460-4877-49cc-9976-dc01fe97bdac":
                        processFromUser_FriendDeleteRequest((OzPDU_U2U_FriendshipDeleteRequest)pdu);
                        break;

                    case "a5ab782c-0aaf-4d58-8476-e2c315b237c9":
                        processFromStation_RegistrationRequest(
                            (OzPDU_U2U_StationRegistrationInDomainController_Request)pdu);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                // A failed handler leaves no reply to the sender, only this log line.
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Error while processing incoming PDU " + pdu.ToString() + ". " + e.Message);
            }

            return true;

        }

        /// <summary>
        /// Every reply from this controller is sent from "DomainController@&lt;domain&gt;@&lt;this
        /// station&gt;" to the given address, using the supplied public key. For domain "d" on
        /// station "S1", that is "DomainController@d@S1".
        /// </summary>
        private void sendResponse(string publicKeyOfTo, string to, OzPDU_U2U pdu)
        {
            string from = "DomainController@" + this.Domain + "@" + OzFeatureMyComputer.StationID;
            OzChatClient.Instance.MasterSendMessage(LogSourceChat, publicKeyOfTo, from, to, pdu);
        }


        /// <summary>
        /// Scans the relay's friend list for this domain and appends matching entries not already
        /// in result. Entries in the localhost domain registered from this machine's station are
        /// skipped here; findFriends_LocalFriends, which runs next, draws on the local connections
        /// instead.
        /// </summary>
        private void findFriends_InRegisteredFriendList(string SearchQuery, string domain, List<OzFriend> result)
        {
            List<OzFriend> friends = OzFriendManagerOfRelay.Instance
                .Select()
                .Where(x => x.Domain == this.Domain)
                .Query();

            friends
                .OrderBy(x => x.ConnectionID)
                .ThenBy(x => x.StationID);

            foreach (var friend in friends)
            {
                string irDomain = CyneTraStrings.GetDomain(friend.ConnectionID);
                if (!(irDomain == "localhost" && friend.StationID == OzFeatureMyComputer.StationID))
                {
                    // The station is cleared on the object returned by Fork, and that is the
                    // object that is matched and added to result.
                    OzFriend f = friend.Fork();
                    f.ClearStationForNotLocalhost();
                    if (!OzFriendSearchHost.SearchMatchFriend(SearchQuery, f)) continue;
                    // Duplicate detection here uses the domain parsed from the friend's own
                    // ConnectionID.
                    if (OzFriendSearchHost.FriendIsInResultSet(f, irDomain, result)) continue;

                    result.Add(f);
                }
            }
        }

        /// <summary>
        /// Together with IsReadyForFriendship returning false, this keeps the controller out of
        /// friend search results.
        /// </summary>
        public override OzVisibility GetVisiblity()
        {
            return OzVisibility.SystemUsersOnly;
        }

        public override bool IsReadyForFriendship()
        {
            return false;
        }

        /// <summary>
        /// Starts disconnected. PerformConnect moves it to connected.
        /// </summary>
        protected override OzConnectionState InitConnectionState()
        {
            return OzConnectionState.Disconnected;
        }

        /// <summary>
        /// Reports connected right after relay setup starts. Registration may still finish later
        /// through the relay events.
        /// </summary>
        protected override void PerformConnect()
        {
            SetupRelayConnection();

            this.CallOnConnected();
        }

        /// <summary>
        /// Only the event subscriptions are removed here. _relayRegistrationSent is reset when
        /// SetupRelayConnection runs on the next connect.
        /// </summary>
        protected override void PerformDisconnect()
        {
            this.unSubscribeFromRelayRegistrationEvents();
            this.CallOnDisconnected();
        }
        /// <summary>
        /// Registers the sending station when this server provides the directory for the target
        /// domain. Otherwise it replies Rejected with an empty password and the error text,
        /// addressed with the key from the request.
        /// </summary>
        private void processFromStation_RegistrationRequest(OzPDU_U2U_StationRegistrationInDomainController_Request pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "Station registration request received from '" + pdu.ToString() + ".");
            string fromUsername;
            string fromDomain;
            string fromStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out fromUsername, out fromDomain, out fromStation);
            string toUsername;
            string toDomain;
            string toStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.ToConnectionAndStation, out toUsername, out toDomain, out toStation);


            // The domain checked is the one in the PDU's To address, not this controller's Domain.
            if (OzFeatureP2PServer.Instance.IsDirectoryServerOf(toDomain) == null)
            {
                string msg = "No directory service is provided for this domain: " + toDomain + ".";
                OzLogger.Log(M.LogSource, LogLevel.ERROR, msg);
                OzPDU_U2U_StationRegistrationInDomainController_Response pdu2 = new OzPDU_U2U_StationRegistrationInDomainController_Response(OzRegistrationType.Rejected, "", msg);
                this.sendResponse(pdu.RSAPublicKey, pdu.FromConnectionAndStation, pdu2);
                return;
            }
            else
            {
                // The success reply is addressed with remote.RSAPublicKey, which
                // saveStationInformation has just copied from the request.
                OzRegisteredStationInDirectory remote = saveStationInformation(fromStation, pdu);

                OzPDU_U2U_StationRegistrationInDomainController_Response pdu2 = new OzPDU_U2U_StationRegistrationInDomainController_Response(OzRegistrationType.Registered, remote.StationPassword, "");

                OzLogger.Log(M.LogSource, LogLevel.Information, "Sending station registration response. Successful registration.");
                this.sendResponse(remote.RSAPublicKey, pdu.FromConnectionAndStation, pdu2);
            }
        }

        /// <summary>
        /// Finds or creates the station record by ID, overwrites its descriptive fields and public
        /// key from the request, marks it Connected and stamps Updated. It keeps any existing
        /// password, then persists the record with UpdateItem.
        /// </summary>
        private OzRegisteredStationInDirectory saveStationInformation(string stationID, OzPDU_U2U_StationRegistrationInDomainController_Request request)
        {
            OzRegisteredStationInDirectory ret = OzRegisteredStationInDomainControllerManager.Instance.FindOrCreateItem(stationID);
            ret.InstalledClient = request.InstalledClient;
            ret.RSAPublicKey = request.RSAPublicKey;
            ret.OSVersion = request.OSVersion;
            ret.DeviceName = request.DeviceName;
            ret.DeviceNameFriendly = request.DeviceNameFriendly;
            ret.ModelName = request.ModelName;
            ret.HardwareCategory = request.HardwareCategory;
            ret.HardwareID = request.HardwareID;
            ret.ConnectionState = OzConnectionState.Connected;
            ret.Updated = OzDateTime.Now;

            GetStationPassword(request, ret);

            OzRegisteredStationInDomainControllerManager.Instance.UpdateItem(ret);
            return ret;
        }
        /// <summary>
        /// A password is generated only when the record has none. A station that registers again
        /// receives the password it was given the first time.
        /// </summary>
        private void GetStationPassword(OzPDU_U2U_StationRegistrationInDomainController_Request request, OzRegisteredStationInDirectory remoteStation)
        {
            if (!String.IsNullOrEmpty(remoteStation.StationPassword))
                return;

            string newStationPassword = CyneTraStrings.RandomPassword(24, 5);
            remoteStation.StationPassword = newStationPassword;
        }

        /// <summary>
        /// The deletion is accepted only when the sender's "username@domain" equals,
        /// case-insensitively, one of the two friend IDs. For example, From "alice@d@S1" gives
        /// "alice@d", which matches "Alice@d". When no friendship exists, the request is dropped
        /// silently.
        /// </summary>
        private void processFromUser_FriendDeleteRequest(OzPDU_U2U_FriendshipDeleteRequest pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "Friend delete request received from '" + pdu.InitiatingFriendID + "' to '" + pdu.TargetFriendID + "'.");
            OzFriend fromFriend = OzFriend.CreateFromID(pdu.InitiatingFriendID);
            OzFriend toFriend = OzFriend.CreateFromID(pdu.TargetFriendID);

            string senderUsername;
            string senderDomain;
            string senderStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out senderUsername, out senderDomain, out senderStation);
            string senderID = senderUsername + "@" + senderDomain;
            if (!String.Equals(fromFriend.ConnectionID, senderID, StringComparison.OrdinalIgnoreCase) &&
                !String.Equals(toFriend.ConnectionID, senderID, StringComparison.OrdinalIgnoreCase))
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "Friend delete request dropped because the sender is not a member of the friendship");
                return;
            }

            OzFriendship fi = OzFriendshipManagerOfRelay.Instance.FindFriendship(fromFriend, toFriend);
            if (fi == null) return;
            OzFriendshipManagerOfRelay.Instance.Remove(fi);
        }

        /// <summary>
        /// The normalized query is used for matching, but the response echoes the original query
        /// text. The results go back to the sending station.
        /// </summary>
        private void processFromUser_FriendSearchRequest(OzPDU_U2U_FriendSearchRequest pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "Friend search request received. Query:  '" + pdu.SearchQuery + "' ");

            string query = prepareSearchQuery(pdu.SearchQuery);

            List<OzFriend> result;
            // The lower-cased domain is passed to findFriends, but the friend-list passes filter
            // by this.Domain.
            findFriends(query, this.Domain.ToLowerInvariant(), out result);
            sendFriendSearchResponse(pdu.FromConnectionAndStation, pdu, pdu.SearchQuery, result);
        }

        private string prepareSearchQuery(string originalQuery)
        {
            string q = originalQuery.ToLowerInvariant();
            if (!q.Contains("@"))
            {
                return q;
            }
            else
            {
                int idxOfAt = q.IndexOf('@');
                return q.Substring(0, idxOfAt);
            }
        }

        /// <summary>
        /// The registered-list pass runs first, so the duplicate check in the local pass sees its
        /// results.
        /// </summary>
        private void findFriends(string searchQuery, string domain, out List<OzFriend> result)
        {
            result = new List<OzFriend>();
            findFriends_InRegisteredFriendList(searchQuery, domain, result);
            findFriends_LocalFriends(searchQuery, result);
        }

        private void sendFriendSearchResponse(string from, OzPDU_U2U_FriendSearchRequest request, string searchQuery, List<OzFriend> searchResult)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "Returning friend search response for '" + searchQuery + "', with " + searchResult.Count + " result(s).");
            OzPDU_U2U_FriendSearchResponse response = new OzPDU_U2U_FriendSearchResponse();
            response.SearchQuery = searchQuery;
            response.SetSearchResult(searchResult);
            sendResponse(request.RSAPublicKey, from, response);
        }

        /// <summary>
        /// Stricter than deletion: the sender must be the initiating friend, not just either
        /// member. If the target has blocked the initiator, the request is dropped. An existing
        /// friendship is reset through setFriendshipUnblocked. The initiator's availability records
        /// are then applied, checked against the sender's station.
        /// </summary>
        private void processFromUser_FriendshipRequest(OzPDU_U2U_FriendshipRequest pdu)
        {
            OzLogger.Log(M.LogSource, LogLevel.Information, "Friendship request received from '" + pdu.InitiatingFriendID + "' to '" + pdu.TargetFriendID + "'.");
            string fromUsername;
            string fromDomain;
            string fromStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out fromUsername, out fromDomain, out fromStation);
            OzFriend fromFriend = OzFriend.CreateFromID(pdu.InitiatingFriendID);
            OzFriend toFriend = OzFriend.CreateFromID(pdu.TargetFriendID);

            if (!String.Equals(fromFriend.ConnectionID, fromUsername + "@" + fromDomain, StringComparison.OrdinalIgnoreCase))
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "Friendship request dropped because the sender is not the initiating friend");
                return;
            }

            if (this.isBlackListedBy(toFriend, fromFriend))
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "Friendship request dropped because of black listed member");
                return;
            }

            bool isNew;
            OzFriendship friendship = OzFriendshipManagerOfRelay.Instance.FindOrCreateFriendship(fromFriend, toFriend, out isNew);
            // A friendship that has just been created keeps whatever access values
            // FindOrCreateFriendship gave it. Only an existing one is reset.
            if (friendship != null && !isNew)
            {
                setFriendshipUnblocked(toFriend, friendship);
            }

            foreach (var avStr in pdu.InitiatingFriendAvailabilities)
            {
                process_AvailabilityUpdateRecord(avStr, fromStation);
            }
        }

        /// <summary>
        /// If the target side has already allowed access, the friendship is left as it is.
        /// Otherwise both sides go back to NotDefinedYet, so an earlier refusal becomes undecided
        /// again, and the change is stored.
        /// </summary>
        private void setFriendshipUnblocked(OzFriend targetFriend, OzFriendship fi)
        {
            if (fi.Friend1 == targetFriend && fi.AccessAllowedByFriend1 == OzAccessType.Allowed)
                return;
            if (fi.Friend2 == targetFriend && fi.AccessAllowedByFriend2 == OzAccessType.Allowed)
                return;

            fi.AccessAllowedByFriend1 = OzAccessType.NotDefinedYet;
            fi.AccessAllowedByFriend2 = OzAccessType.NotDefinedYet;
            fi.Updated = OzDateTime.Now;
            OzFriendshipManagerOfRelay.Instance.UpdateItem(fi);
        }
        /// <summary>
        /// Sends the friendship info to every availability entry of the recipient's connection ID,
        /// which means once per station the recipient is available on.
        /// </summary>
        private void sendFriendInfo(OzFriend to, OzFriendship friendShip)
        {
            OzPDU_U2U_FriendInfo pdu = new OzPDU_U2U_FriendInfo(friendShip, OzAvailabilityManagerOfDomainController.Instance);
            List<OzAvailability> avs = OzAvailabilityManagerOfDomainController.Instance.Select().Where(x => x.ConnectionID == to.ConnectionID).Query();

            foreach (OzAvailability av in avs)
            {
                this.sendResponse(av.RSAPublicKey, av.ConnectionID + "@" + av.StationID, pdu);
            }
        }
        /// <summary>
        /// Returns false when there is no friendship between the two. Otherwise it returns whether
        /// "by" has blocked it.
        /// </summary>
        private bool isBlackListedBy(OzFriend by, OzFriend friend)
        {
            OzFriendship fs = OzFriendshipManagerOfRelay.Instance.FindFriendship(by, friend);

            if (fs == null) return false;

            if (fs.IsBlockedBy(by)) return true;
            return false;
        }
        /// <summary>
        /// The steps run in this order: server present, precondition checks, authentication, then
        /// friend and station registration. Each failure sends a UserLogonFailed reply with a null
        /// private key. On success, the reply carries the private key of the stored friend, which
        /// may be an existing record rather than the new one.
        /// </summary>
        private void processFromUser_LoginRequest(OzPDU_U2U_LoginRequest loginPDU)
        {
            string username = loginPDU.Username + "@" + loginPDU.Domain;
            OzLogger.Log(M.LogSource, LogLevel.Information, "Login request received. " + username);

            string fromUsername;
            string fromDomain;
            string fromStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(loginPDU.FromConnectionAndStation, out fromUsername, out fromDomain, out fromStation);

            if (this.Server == null)
            {
                string msg2 = "This domain is not configured at this server";
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Login failed for user " + loginPDU.Username + "@" + loginPDU.Domain + ": " + msg2);
                sendLoginResponse(loginPDU, OzAuthenticationStatus.UserLogonFailed, msg2, null);
                return;
            }
            OzAuthenticationProvider authenticationProvider = this.Server.Config.DomainAuthProvider;

            string errorMessage;
            if (!canLogin(loginPDU.FromConnectionAndStation, loginPDU, authenticationProvider, out errorMessage))
            {
                OzLogger.Log(M.LogSource, LogLevel.ERROR, "Login error for user " + loginPDU.Username + "@" + loginPDU.Domain + ": " + errorMessage);
                sendLoginResponse(loginPDU, OzAuthenticationStatus.UserLogonFailed, errorMessage, null);
                return;
            }

            OzAuthenticationResult result =
                authenticate(loginPDU.FromConnectionAndStation, loginPDU, authenticationProvider);

            if (result.Status == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "User authentication request accepted by the authentication provider. Username: " + username);

                OzFriend friend = this.registerFriend(loginPDU);
                this.registerFriendAtStation(friend, loginPDU);

                sendLoginResponse(loginPDU, result.Status, result.ErrorMessage, friend.RSAPrivateKey);
            }
            else
            {
                OzLogger.Log(M.LogSource, LogLevel.Warning, "User authentication request rejected by the authentication provider. Username: " + username);
                sendLoginResponse(loginPDU, OzAuthenticationStatus.UserLogonFailed, result.ErrorMessage, null);
            }
        }

        /// <summary>
        /// Checks run in order: an empty password is allowed only for a local chat service, system
        /// usernames are refused, and an authentication provider must be configured. The first
        /// failing check sets errorMessage.
        /// </summary>
        private bool canLogin(string from, OzPDU_U2U_LoginRequest request, OzAuthenticationProvider authProvider, out string errorMessage)
        {
            if (!IsLocalChatService(request) && String.IsNullOrEmpty(request.Password))
            {
                errorMessage = "Cannot use empty password";
                return false;
            }

            if (OzFeatureP2P.IsP2PSystemUser(request.Username))
            {
                errorMessage = "Cannot login with a system accunt";
                return false;
            }

            if (authProvider == null)
            {
                errorMessage = "Authentication provider not configured properly";
                return false;
            }

            errorMessage = "";
            return true;
        }
        /// <summary>
        /// A local chat service is accepted without consulting the provider. Any other status falls
        /// through to the configured provider.
        /// </summary>
        private OzAuthenticationResult authenticate(string from, OzPDU_U2U_LoginRequest request, OzAuthenticationProvider authProvider)
        {
            OzAuthenticationResult ret = authenticateLocalChatService(request, authProvider);
            if (ret.Status == OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                return ret;
            }
            return authenticateWithProvider(from, request, authProvider);
        }

        /// <summary>
        /// status stays default(OzAuthenticationStatus) unless the request is a local chat service.
        /// authenticate only tests for UserSuccessfullyLoggedIn, so any other value leads to the
        /// provider.
        /// </summary>
        private OzAuthenticationResult authenticateLocalChatService(OzPDU_U2U_LoginRequest request, OzAuthenticationProvider authProvider)
        {
            OzAuthenticationStatus status = default(OzAuthenticationStatus);

            if (IsLocalChatService(request))
            {
                OzLogger.Log(M.LogSource, LogLevel.Information, "User authentication accepted for local chat service: " + request.FromConnectionAndStation);
                status = OzAuthenticationStatus.UserSuccessfullyLoggedIn;
            }

            return new OzAuthenticationResult(authProvider, null, status, "");
        }

        private OzAuthenticationResult authenticateWithProvider(string from, OzPDU_U2U_LoginRequest request, OzAuthenticationProvider authProvider)
        {
            OzAuthenticationRequest authRequest = new OzAuthenticationRequest();
            authRequest.Username = request.Username;
            authRequest.Password = request.Password;
            authRequest.Domain = request.Domain;
            return authProvider.Authenticate(authRequest);
        }

        /// <summary>
        /// Builds a candidate friend from the login and hashes the password with SHA-256. An
        /// existing friend with the same ID is returned instead of the candidate. In both paths,
        /// UpdateKeysIfPasswordUpdated decides whether the login's keys replace the stored ones,
        /// and the item is saved only when it reports a change.
        /// </summary>
        private OzFriend registerFriend(OzPDU_U2U_LoginRequest pdu)
        {
            OzFriend friend = new OzFriend();
            friend.ConnectionID = pdu.Username + "@" + pdu.Domain;
            friend.StationID = CyneTraStrings.GetStation(pdu.FromConnectionAndStation);
            friend.TypeName = pdu.TypeName;
            friend.TypeNameNice = pdu.TypeNameNice;
            friend.RSAPrivateKey = pdu.UserPrivateKey;
            friend.RSAPublicKey = pdu.UserPublicKey;

            string passwordSha256 = CyneTraStrings.sha256(pdu.Password);

            var existingFriend = OzFriendManagerOfRelay.Instance.FindItem(friend.ID);
            if (existingFriend != null)
            {
                if (existingFriend.UpdateKeysIfPasswordUpdated(pdu.UserPublicKey, pdu.UserPrivateKey, passwordSha256))
                {
                    OzFriendManagerOfRelay.Instance.UpdateItem(existingFriend);
                }
                return existingFriend;
            }

            OzFriendManagerOfRelay.Instance.FindOrCreateFriend(friend);
            if (friend.UpdateKeysIfPasswordUpdated(pdu.UserPublicKey, pdu.UserPrivateKey, passwordSha256))
            {
                OzFriendManagerOfRelay.Instance.UpdateItem(friend);
            }

            return friend;
        }

        /// <summary>
        /// Links the friend to the station it logged in from and overwrites the station's public
        /// key with the one in the login PDU.
        /// </summary>
        private void registerFriendAtStation(OzFriend f, OzPDU_U2U_LoginRequest pdu)
        {
            string stationID = CyneTraStrings.GetStation(pdu.FromConnectionAndStation);

            OzRegisteredStationInDirectory rsid = OzRegisteredStationInDomainControllerManager.Instance.FindOrCreateItem(stationID);
            rsid.RSAPublicKey = pdu.RSAPublicKey; 
            rsid.FriendAdd(f);

            OzRegisteredStationInDomainControllerManager.Instance.UpdateItem(rsid);
        }

        /// <summary>
        /// True only when the request comes from this machine's station and the claimed
        /// "username@domain" is a local connection that is not an OzUser. For example, From
        /// "x@d@S_local" with Username "svc" and Domain "d" returns true when "svc@d" exists
        /// locally as a non-user connection.
        /// </summary>
        private bool IsLocalChatService(OzPDU_U2U_LoginRequest request)
        {
            string username;
            string domain;
            string station;
            CyneTraStrings.GetUsernameAndDomainAndStation(request.FromConnectionAndStation, out username, out domain, out station);
            if (station != OzFeatureMyComputer.StationID) return false;

            string testLocalUsername = request.Username + "@" + request.Domain;

            OzC localC = OzConnectionManager.Instance[testLocalUsername];
            if (localC == null) return false;
            if (typeof(OzUser).IsAssignableFrom(localC.GetType())) return false;
            return true;
        }

        /// <summary>
        /// Every record in the update is checked against the station that sent the PDU.
        /// </summary>
        private void processFromUser_AvailabilityUpdate(OzPDU_U2U_AvailabilityUpdate pdu)
        {
            string fromUsername;
            string fromDomain;
            string fromStation;
            CyneTraStrings.GetUsernameAndDomainAndStation(pdu.FromConnectionAndStation, out fromUsername, out fromDomain, out fromStation);
            foreach (var updateInfo in pdu.Availabilities)
            {
                process_AvailabilityUpdateRecord(updateInfo, fromStation);
            }
        }

        /// <summary>
        /// Parses one CSV availability record. Records for a station other than the sender's are
        /// refused. Otherwise the availability store is updated and the station record is brought
        /// in line. A log entry is written only when the availability actually changed.
        /// </summary>
        private void process_AvailabilityUpdateRecord(string updateInfo, string fromStation)
        {
            OzAvailability av;
            OzFriend friend;
            bool localhostDomain;
            identifyFriend(updateInfo, out av, out friend, out localhostDomain);


            if (av.StationID != fromStation)
            {
                OzLogger.Log(this.LogSource, LogLevel.Warning, "Friend availability update not accepted for other stations");
                return;
            }

            bool updated;
            updateFriendStatusAtStation(av, friend, out updated);

            updateStationStatus(av, friend);

            if (!updated)
            {
                return;
            }

            this.logAvailabilityUpdate(av, friend);
        }

        /// <summary>
        /// Parses the record and derives its friend. As a side effect, the friend is created in the
        /// relay friend manager if it is not there yet.
        /// </summary>
        private void identifyFriend(string updateInfo, out OzAvailability av, out OzFriend friend, out bool localhostDomain)
        {
            av = OzAvailability.FromCsv(updateInfo);
            friend = av.GetFriend();

            string dom = CyneTraStrings.GetDomain(friend.ConnectionID);
            localhostDomain = (dom == "localhost");

            OzFriendManagerOfRelay.Instance.FindOrCreateFriend(friend);
        }

        /// <summary>
        /// The updated flag from the availability manager decides whether
        /// process_AvailabilityUpdateRecord writes a log entry.
        /// </summary>
        private void updateFriendStatusAtStation(OzAvailability av, OzFriend friend, out bool updated)
        {
            bool isNew;
            OzAvailabilityManagerOfDomainController.Instance.UpdateAvailability(av, out isNew, out updated);
        }

        /// <summary>
        /// Only a Disconnected-to-Connected transition is copied to the station record. Any other
        /// state change leaves it untouched. A differing public key replaces the stored one, and
        /// the friend is added when missing. Each change is saved separately.
        /// </summary>
        private void updateStationStatus(OzAvailability station, OzFriend friend)
        {
            OzRegisteredStationInDirectory updatedStation = OzRegisteredStationInDomainControllerManager.Instance.FindOrCreateItem(station.StationID);

            if (updatedStation.ConnectionState == OzConnectionState.Disconnected &&
                station.ConnectionState == OzConnectionState.Connected)
            {
                updatedStation.ConnectionState = OzConnectionState.Connected;
                OzRegisteredStationInDomainControllerManager.Instance.UpdateItem(updatedStation);
            }

            if (updatedStation.RSAPublicKey != station.RSAPublicKey)
            {
                updatedStation.RSAPublicKey = station.RSAPublicKey;
                OzLogger.Log(this.LogSource, LogLevel.Warning, "Station RSA public key updated. Why?");
                OzRegisteredStationInDomainControllerManager.Instance.UpdateItem(updatedStation);
            }

            if (!updatedStation.FriendExists(friend))
            {
                updatedStation.FriendAdd(friend);
                OzRegisteredStationInDomainControllerManager.Instance.UpdateItem(updatedStation);
            }
        }
        /// <summary>
        /// Records the state reported by the record, stamped with the current time.
        /// </summary>
        private void logAvailabilityUpdate(OzAvailability station, OzFriend friend)
        {
            OzAvailabilityLog availabilityLog = new OzAvailabilityLog();
            availabilityLog.ConnectionID = station.ConnectionID;
            availabilityLog.StationID = station.StationID;
            availabilityLog.Date = OzDateTime.Now;
            availabilityLog.ConnectionState = station.ConnectionState;
            availabilityLog.ConnectionStateInfo = station.ConnectionStateInfo;
            OzAvailabilityLogManager.Instance.Add(availabilityLog);
        }

        /// <summary>
        /// Starts from the base powers and adds the power selector. It removes the account and
        /// group-member-editor powers and also drops the editor from the selector's list.
        /// </summary>
        protected override void CreatePowers()
        {
            base.CreatePowers();
            PowerHost.CreatePower<OzPowerPowerSelector>();

            PowerHost.DeletePower<OzPowerAccount>();
            PowerHost.DeletePower<OzPowerGroupMemberEditor>();
            var powerListItems = this.PowerHost.GetPower<OzPowerPowerSelector>().Powers;

            powerListItems.Remove(x => x is OzPowerGroupMemberEditor);
        }

        /// <summary>
        /// Publishes the domain's "directory" record as "&lt;station&gt;,&lt;public key&gt;",
        /// signed off with the registration key of the chat server whose Name equals Domain.
        /// </summary>
        public void UpdateDNS()
        {
            OzSrvChat chatServer = OzSrvManager.Instance.FirstOrDefault(x => x is OzSrvChat && (x as OzSrvChat).Name == this.Domain) as OzSrvChat;
            OzChatDNSClient.Instance.UpdateDNSRecord(this.Domain, "directory", OzFeatureMyComputer.StationID + "," + RSAKey.PublicKey, chatServer.Config.DomainRegKey);
        }

        /// <summary>
        /// Resets the flag first, so a reconnect always registers again. With no DNS record for the
        /// domain, nothing else happens.
        /// </summary>
        public void SetupRelayConnection()
        {
            _relayRegistrationSent = false;

            OzChatDNSRecord record = OzChatDNSClient.Instance.LookupDNSRecord(this.Domain, true);
            if (record == null)
            {
                return;
            }

            // When this machine is the relay, registration is handed straight to the local relay
            // controller. No events are subscribed in this case.
            if (record.RelayStationID == OzFeatureMyComputer.StationID)
            {
                registerInLocalRelay();
                return;
            }

            string connId;
            bool relayConnectionOpen = OzRelayManager.Instance.IsRelayConnectionOpen(record.RelayStationID, out connId);
            // An already open relay link allows immediate registration, but only once the P2P
            // feature has started.
            if (relayConnectionOpen && OzFeatureP2P.FeatureStarted)
            {
                this.registerDomainControllerInRelay();
            }

            // Subscribing covers the other cases: a later success event from this relay sends the
            // registration.
            this.subscribeForRelayRegistrationEvents();
            if (!relayConnectionOpen)
            {
                // A missing link is opened here, and its success event then triggers registration.
                OzRelayManager.Instance.CreateLinkToRelay("Domain controller of " + this.Domain, record.RelayStationID, record.RelayEndpoint, record.RelayPublicKey, this.Domain);
            }
        }

        /// <summary>
        /// Builds the same registration PDU as registerDomainControllerInRelay. From is set by hand
        /// because the PDU goes straight to the relay controller rather than through
        /// MasterSendMessage. _relayRegistrationSent is not touched.
        /// </summary>
        private void registerInLocalRelay()
        {
            OzPDU_U2U_DomainControllerRegistrationInRelay pdu = new OzPDU_U2U_DomainControllerRegistrationInRelay(Domain, OzFeatureEncryption.RSAKey.PublicKey);
            pdu.FromConnectionAndStation = "DomainController@" + Domain + "@" + OzFeatureMyComputer.StationID;
            OzRelayController.Instance.DomainControllerRegistrationReceived(pdu);
        }

    }
}
