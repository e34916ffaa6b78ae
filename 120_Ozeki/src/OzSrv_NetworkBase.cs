using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace Ozeki
{
    /// <summary>
    /// Base class for all network services, providing core functionality for accepting connections and handling clients.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <b>When to use OzSrv_NetworkBase</b> directly: When you need to create a custom network service. Derived classes create the protocol stack and can override the hooks for client connection handling, user lookup and user creation.
    /// </para>
    /// <para>
    /// <b>Key features</b> include: Handling of connecting and disconnecting clients, login requests checked by the configured authentication provider, disconnecting clients that have been inactive for five minutes, and a "Clients" tab listing the connected clients.
    /// </para>
    /// </remarks>
    [DataContract(Name = "OzSrv_NetworkBase", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Network service", ShortName = "Network service")]
    [OzA_Description(
        "A network service allows you to accept connections from clients over the Internet or Local area network.")]
    [OzA_Icon("OzSMSServiceSMPP_Icon.svg")]
    [OzA_FormHeader(DescriptionLabel = "Please configure your network service")]
    public class OzSrv_NetworkBase : OzSrv, IOzConfigProvider
    {
        protected OzProtocolStack ProtocolStack = null;

        /// <summary>
        /// The current active users.
        /// </summary>
        private OzItemManagerSelection<OzC> ActiveUsers;

        /// <summary>
        /// Idle limit in milliseconds: 300000 ms is five minutes. The cleanup runs once a minute,
        /// so an idle client can stay connected for up to about six minutes.
        /// </summary>
        public const int InactiveDisconnectTimeout = 300000;

        private OzHeartBeatEntry hbe;

        private OzGPC_Container clientContainer;

        protected virtual OzAuthenticationProvider GetAuthenticationProvider()
        {
            return Conf_Srv_NetworkService.AuthProvider.Item;
        }

        protected override string GetDescription()
        {
            return "Port: " + Port.ToString();
        }

        /// <summary>
        /// Schedules performCleanup every minute. The handle is kept in hbe so that
        /// stopCleanupTimer can unschedule it.
        /// </summary>
        private void startCleanupTimer()
        {
            hbe =
                OzFeatureBackground.Instance.BackgroundThreadCPUSync
                    .Schedule("OzSrv_NetworkBase/startCleanupTimer", performCleanup, TimeSpan.FromMinutes(1), false);
        }

        private void stopCleanupTimer()
        {
            OzFeatureBackground.Instance.BackgroundThreadCPUSync.Unschedule(hbe);
        }

        /// <summary>
        /// Each link from the protocol stack down to its connection manager can be absent, for
        /// example before connect or after disconnect. Any missing link makes the pass a no-op.
        /// </summary>
        private void performCleanup()
        {
            if (ProtocolStack == null) return;

            OzP bottomLayer = ProtocolStack.LayerBottom;
            if (bottomLayer == null) return;

            OzClientManager clientManager = bottomLayer.ClientManager;
            if (clientManager == null) return;

            OzItemManager<OzP> connections = clientManager.Connections as OzItemManager<OzP>;
            if (connections == null) return;

            List<OzP> query = connections.Select().Query();
            foreach (OzP client in query)
            {
                removeClientIfInactive(client);
            }
        }

        private void removeClientIfInactive(OzP client)
        {
            OzP l2 = client.LayerBelowToTheBottom;

            // Environment.TickCount is in milliseconds and wraps around, so the deadline is kept
            // as a tick value and compared by difference instead of against an absolute time.
            int maxTick = l2.LastDataSentOrReceivedTick + InactiveDisconnectTimeout;
            int now = Environment.TickCount;

            // A gap wider than the timeout in either direction means the tick value no longer fits
            // the expected window, for example after a wrap. The timestamp is reset to now, so the
            // client gets a new full timeout instead of being dropped.
            if (Math.Abs(maxTick - now) > InactiveDisconnectTimeout)
            {
                l2.LastDataSentOrReceivedTick = Environment.TickCount;
                return;
            }

            // With last activity at 1000 and the timeout at 300000, maxTick is 301000, so the
            // client is disconnected once TickCount passes 301000.
            if (maxTick - now < 0)
            {
                removeClient(client);
            }
        }

        private void removeClient(OzP client)
        {
            OzLogger.Log(client.LogSource, LogLevel.Info, "Client disconnected due to inactivity");
            client.Disconnect();
        }

        /// <summary>
        /// Configuration for the network service, including port and auth provider.
        /// </summary>
        [DataMember]
        [OzA_Form("Service")]
        public OzConf_SrvNetworkService Conf_Srv_NetworkService { get; set; }

        /// <summary>
        /// Port of the server.
        /// </summary>
        [OzA_Details_ControlTable("Port", Section = "Connection", Type = typeof(OzGPC_Label))]
        public int Port
        {
            get { return Conf_Srv_NetworkService.Port; }
        }

        /// <summary>
        /// Sets authentication provider for the service. Adds to config manager if not present.
        /// </summary>
        /// <param name="provider">Auth provider to set.</param>
        /// <remarks>
        /// <para>
        /// This method configures the authentication provider used by the network service for login requests. If the provider is not already in the config item manager, it is added.
        /// </para>
        /// </remarks>
        public void SetAuthProvider(OzAuthenticationProvider provider)
        {
            if (!Conf_Srv_NetworkService.AuthProvider.ItemManager.ContainsKey(provider.ID))
            {
                Conf_Srv_NetworkService.AuthProvider.ItemManager.Add(provider);
            }

            Conf_Srv_NetworkService.AuthProvider.Item = provider;
        }

        /// <summary>
        /// The cleanup timer and the client list come first, then the event handlers are attached.
        /// The derived hook runs last, so it sees the stack fully wired.
        /// </summary>
        protected void wireUpConnectionEvents()
        {
            startCleanupTimer();
            createClientList();
            ProtocolStack.LayerTop.OnConnected += Connection_OnConnected;
            ProtocolStack.LayerTop.OnDisconnected += Connection_OnDisconnected;
            ProtocolStack.LayerTop.ClientManager.OnClientConnected += ClientManager_OnClientConnected;
            ProtocolStack.LayerTop.ClientManager.OnClientDisconnected += ClientManager_OnClientDisconnected;
            wireUpConnectionEvents2();
        }

        protected virtual void wireUpConnectionEvents2()
        {
        }

        /// <summary>
        /// Must mirror wireUpConnectionEvents. Each handler attached there has to be detached here,
        /// or a disposed stack keeps calling into this service.
        /// </summary>
        protected void wireDownConnectionEvents()
        {
            stopCleanupTimer();
            disposeClientList();
            ProtocolStack.LayerTop.OnConnected -= Connection_OnConnected;
            ProtocolStack.LayerTop.OnDisconnected -= Connection_OnDisconnected;
            ProtocolStack.LayerTop.ClientManager.OnClientConnected -= ClientManager_OnClientConnected;
            ProtocolStack.LayerTop.ClientManager.OnClientDisconnected -= ClientManager_OnClientDisconnected;
            wireDownConnectionEvents2();
        }

        protected virtual void wireDownConnectionEvents2()
        {
        }

        private void Connection_OnDisconnected(object sender, OzConnEventArgs e)
        {
            CallOnDisconnected(); 
        }

        private void Connection_OnConnected(object sender, OzConnEventArgs e)
        {
            CallOnConnected();
            OzLogger.Log(M.LogSource, LogLevel.Notification, "Service started on port " + Conf_Srv_NetworkService.Port);
        }

        /// <summary>
        /// Sealed, so derived classes change behaviour only through CreateProtocolStack and the
        /// wire-up hooks. If no stack is created, connecting does nothing.
        /// </summary>
        protected sealed override void PerformConnect()
        {
            CreateProtocolStack();
            if (ProtocolStack == null) return;

            ProtocolStack.LogSource = M.LogSource;
            ProtocolStack.ID = ID;
            wireUpConnectionEvents();
            ProtocolStack.LayerTop.Connect();
        }

        protected virtual void CreateProtocolStack()
        {
        }

        /// <summary>
        /// Events are unwired before the stack is disconnected and disposed, so teardown events
        /// from the stack no longer reach this service. The field is cleared so later calls become
        /// no-ops.
        /// </summary>
        protected sealed override void PerformDisconnect()
        {
            if (ProtocolStack == null) return;

            wireDownConnectionEvents();
            ProtocolStack.Disconnect();
            ProtocolStack.Dispose();
            ProtocolStack = null;
        }

        private void ClientManager_OnClientConnected(object sender, OzConnEventArgs e)
        {
            // Walks down the layers to the first one that carries Auth. A connection with no such
            // layer gets no login handling at all.
            OzP layer = e.ConnHandler as OzP;
            while (layer != null &&
                   !(layer is IOzNetworkServiceAuthentication)) layer = layer.LayerBelow;

            if (layer == null) return;
             
            (layer as IOzNetworkServiceAuthentication).Auth.OnLoginRequest += networkServer_OnLoginRequest;
            OzLogger.Log(M.LogSource, LogLevel.Notification, "Client connected. " + layer.LayerBelowToTheBottom);
        }

        protected virtual void handleClientConnected(OzP p, OzC_NetworkUserBase user)
        {
        }

        private void ClientManager_OnClientDisconnected(object sender, OzConnEventArgs e)
        {
            OzP l0 = e.ConnHandler as OzP;
            while (l0 != null && !(l0 is IOzNetworkServiceAuthentication)) l0 = l0.LayerBelow;

            if (l0 == null) return;
            (l0 as IOzNetworkServiceAuthentication).Auth.OnLoginRequest -= networkServer_OnLoginRequest;
            OzLogger.Log(M.LogSource, LogLevel.Notification, "Client disconnected. " + l0.LayerBelowToTheBottom);
            handleClientDisconnected(l0);
        }

        protected virtual void handleClientDisconnected(OzP p)
        {
        }

        /// <summary>
        /// Handles login requests from clients.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Event args containing sync request and protocol.</param>
        /// <remarks>
        /// <para>
        /// <b>The problem this solves:</b> Centralized handling of client login requests, validating credentials via auth provider, associating connections to users, and registering with managers. Without it, services couldn't secure or track clients.
        /// </para>
        /// <para>
        /// Handles the event when a login request is received from a client. Authenticates using the provider, associates the connection with the user (creating if needed), updates details, and logs success/failure.
        /// </para>
        /// </remarks>
        protected virtual void networkServer_OnLoginRequest(object sender,
                                                            OzEventArgs<OzAuthenticationRequestSynchronized> e)
        {
            var username = e.Item.Request.Username;
            var password = e.Item.Request.Password;
            // StateObject must be the OzP connection that raised the request, because the cast
            // fails on any other type.
            var p = (OzP)e.Item.Request.StateObject;

            var provider = GetAuthenticationProvider();

            // Without a provider nothing is authenticated, and the check below treats the request
            // as failed.
            if (provider != null)
            {
                OzFeatureAuthentication.Instance.Authenticate(provider, e.Item);
            }

            // Only an explicit UserSuccessfullyLoggedIn status counts as success. A missing result
            // is handled as a failure.
            if (provider == null ||
                e.Item.Result == null ||
                e.Item.Result.Status != OzAuthenticationStatus.UserSuccessfullyLoggedIn)
            {
                var username_wrong = "Login failed for '" + e.Item.Request.Username + "'. " + 
                                     (e.Item.Result == null ? "" : e.Item.Result.ErrorMessage) + ". ";

                var by = "By: " +
                         (provider == null
                              ? "Undefined authentication provider" : provider.ToString()) + ". ";

                var client = "Client: " + p.LayerBelowToTheBottom.RemoteEndPoint + ". ";

                OzLogger.Log(M.LogSource, LogLevel.Info, username_wrong + client + by);
                return;
            }

            OzC_NetworkUserBase user;
            string err;
            // Authentication can succeed and the login still be rejected here, for example on a
            // user type mismatch or when the user refuses the client. The result status is then
            // overwritten to UserLogonFailed.
            if (!findNetworkClientC(username, password, p, out user, out err))
            {
                OzLogger.Log(M.LogSource, LogLevel.Info,
                             "Login failed with username '" + e.Item.Request.Username + "'. " + err);

                e.Item.Result.Status = OzAuthenticationStatus.UserLogonFailed;
                e.Item.Result.ErrorMessage = err;
                return;
            }

            OzLogger.Log(M.LogSource, LogLevel.Notification,
                         "Successful login with username " + e.Item.Request.Username + ". Using authentication provider " +
                         GetAuthenticationProvider().ToString());

            handleClientConnected(p, user);
        }

        protected bool findNetworkClientC(string username, string password, OzP p, out OzC_NetworkUserBase user,
                                          out string errorMessage)
        {
            if (!FindOrCreateNetworkClientUser(username, password, out user))
            {
                errorMessage = "Could not find the associated connection.";
                return false;
            }

            // Ownership and the log source are set before the CanClientConnect check, so they stay
            // changed even when the connection is refused.
            p.Owner = this;

            if (p.Stack != null)
            {
                p.Stack.LogSource = user.LogSource; // Log under the connection log source
            }

            string text;
            if (!user.CanClientConnect(p, out text))
            {
                errorMessage = "Client connection not allowed. " + text;
                return false;
            }

            if (Conf_Srv_NetworkService != null && Conf_Srv_NetworkService.LimitConnectionToOneLinkPerUser)
            {
                user.disconnectNetworkClients();
            }

            user.RegisterClientConnection(p);

            errorMessage = "";
            return true;
        }

        /// <summary>
        /// Finds or creates a network client user by username.
        /// </summary>
        /// <param name="userName">Username to find/create.</param>
        /// <param name="password">Password passed on when the user details are updated.</param>
        /// <param name="user">Found/created user out.</param>
        /// <returns>True if successfully found/created; false if type mismatch.</returns>
        /// <remarks>
        /// <para>
        /// <b>The problem this solves:</b> Ensures users exist for sessions without manual creation on login, while validating types to prevent associating wrong connection types with sessions.
        /// </para>
        /// <para>
        /// Looks up connections by name in the global manager; if none is found, creates a new one. If one is found and its type matches the supported network user type, uses it; otherwise logs the type mismatch and fails.
        /// </para>
        /// </remarks>
        /// <example>
        /// <para>Finding a user on login.</para>
        /// <code>
        /// OzC_NetworkUserBase user;
        /// bool success = service.FindOrCreateNetworkClientUser("username", null, out user);
        /// </code>
        /// </example>
        /// <seealso cref="GetSupportedNetworkUserType"/>
        public bool FindOrCreateNetworkClientUser(string userName, string password, out OzC_NetworkUserBase user)
        {
            var uQuery =
                OzConnectionManager.Instance.Select().Where(x => x.Name == userName);

            // No connection has this name yet, so a new user is created and registered. If
            // createNetworkClientUser returns null, nothing is added, but
            // updateNetworkClientDetails still runs with null and the method returns true.
            if (uQuery.Length == 0)
            {
                user = createNetworkClientUser(userName);
                if (user != null)
                {
                    OzConnectionManager.Instance.Add(user);
                }

                updateNetworkClientDetails(user, userName, password);
                return true;
            }
            // Only the first match is used when several connections share the name.
            var found = uQuery.Query()[0];
            // A connection with this name that is not of the supported user type is never reused
            // for a login.
            if (!GetSupportedNetworkUserType().IsAssignableFrom(found.GetType()))
            {
                OzLogger.Log(M.LogSource, LogLevel.Info,
                             "Login failed with username " + userName + ". " +
                             "A connection with the same name exists, but it is not an " +
                             GetSupportedNetworkUserType().Name + " user. " +
                             "Authentication was done using authentication provider " +
                             GetAuthenticationProvider().ToString());

                user = null;
                return false;
            }

            user = found as OzC_NetworkUserBase;
            updateNetworkClientDetails(user, userName, password);
            return true;
        }

        protected virtual void updateNetworkClientDetails(OzC_NetworkUserBase user, string username, string password)
        {
        }

        /// <summary>
        /// Supported network user type.
        /// </summary>
        protected virtual Type GetSupportedNetworkUserType()
        {
            return typeof(OzC_NetworkUserBase);
        }

        protected virtual OzC_NetworkUserBase createNetworkClientUser(string userName)
        {
            return new OzC_NetworkUserBase(userName);
        }

        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            var base_tasp = base.GetTabs(r);
            base_tasp.Add(createTab_Clients());
            return base_tasp;
        }

        /// <summary>
        /// Each call builds a new container and replaces the field, so only the most recently
        /// opened tab keeps getting updates.
        /// </summary>
        public OzProvidedTabPage createTab_Clients()
        {
            clientContainer = new OzGPC_Container();
            clientContainer.CSS.Box.Width = "100%";
            clientContainer.CSSUpdate();

            createClientList();

            return new OzProvidedTabPage("Clients", clientContainer, "computer-network.svg",
                                         OzVisibility.VisibleOnCondition,
                                         "OzBlueControlButton OzControlButton", false);
        }

        /// <summary>
        /// Returns early until both the tab and the protocol stack exist, so it is called both when
        /// the tab is created and when events are wired.
        /// </summary>
        private void createClientList()
        {
            if (clientContainer == null) return;
            if (ProtocolStack == null) return;

            OzP l2 = ProtocolStack.LayerBottom;
            if (l2 == null) return;

            OzClientManager l3 = l2.ClientManager;
            if (l3 == null) return;

            OzItemManager<OzP> l4 = l3.Connections as OzItemManager<OzP>;
            if (l4 == null) return;

            // The previous grid is disposed before it is replaced, so repeated calls do not leak
            // grids.
            if (clientContainer.Content != null)
            {
                clientContainer.Content.Dispose();
                clientContainer.Content = null;
            }

            OzGPC_Grid<OzP> ozGPC_Grid = l4.Admin(OzAdminType.Grid) as OzGPC_Grid<OzP>;
            ozGPC_Grid.CSS.Box.Width = "100%";
            ozGPC_Grid.CSS.Box.Height = "100%";
            ozGPC_Grid.CSSUpdate();
            clientContainer.Content = ozGPC_Grid;
            clientContainer.Refresh();
        }

        /// <summary>
        /// Swaps the grid for a notice so the tab stays valid while the service is stopped.
        /// </summary>
        private void disposeClientList()
        {
            if (clientContainer == null) return;

            if (clientContainer.Content != null)
            {
                clientContainer.Content.Dispose();
                clientContainer.Content = null;
            }

            clientContainer.Content = new OzGPC_Label("This service not enabled.");
            clientContainer.Refresh();
        }

        /// <summary>
        /// A new configuration with the network user auth provider is created only on Create. When
        /// loading, the deserialized configuration is kept.
        /// </summary>
        protected sealed override void PerformLoadedOrCreated(OzCreateAction createAction)
        {
            ActiveUsers = new OzItemManagerSelection<OzC>();
            ActiveUsers.SelectionSource = OzConnectionManager.Instance;

            if (createAction == OzCreateAction.Created)
            {
                Conf_Srv_NetworkService = new OzConf_SrvNetworkService();
                Conf_Srv_NetworkService.SetAuthProviderToNetworkUser();
            }

            PerformInitLoadedOrCreated2(createAction);
        }

        /// <summary>
        /// Fills the service's settings with their defaults; services override it to set their own
        /// (port, link limit, protocol settings) and then call the base.
        /// </summary>
        public virtual void CreateDefaultValues<T>()
        {
        }

        protected virtual void PerformInitLoadedOrCreated2(OzCreateAction createAction)
        {
        }
    }
}
