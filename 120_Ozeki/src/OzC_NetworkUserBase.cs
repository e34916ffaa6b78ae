using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// Provides the base of operations of networked lightweight SMS gateways which can
    /// accept and handle multiple connections from external clients.
    /// </summary>
    [Serializable]
    [OzA_NiceTypeName("Net user base")]
    [OzA_Icon("User_TypeIcon.svg")]
    [DataContract(Name = "OzC_NetworkUserBase", Namespace = "Ozeki")]
    public class OzC_NetworkUserBase : OzC_ServiceUser, IOzMessagingQueues, IOzSMSApplication, IOzMonitored, IOzUpdateNotification
    {
        /// <summary>
        /// List of client connections that are currently connected to the service. The list itself is used
        /// as the lock object to synchronize access and state updates.
        /// </summary>
        protected List<OzP> ClientConnections;

        /// <summary>
        /// Currently connected clients shown as a list control. This list is dynamically updated
        /// based on the connected clients.
        /// </summary>
        private OzGPC_List connectedClients;

        /// <summary>
        /// Specifies the role of the object in communication
        /// </summary>
        public override OzConnectionMode ConnectionMode
        {
            // The service listens; clients connect to it.
            get { return OzConnectionMode.Server; }
        }

        /// <summary>
        /// Whether the message sender should request a delivery report.
        /// </summary>
        public override OzDeliveryReportMethod IsDeliveryReportRequested()
        {
            return OzDeliveryReportMethod.ReportWithReferencedMessage;
        }

        /// <summary>
        /// Can be used to decide whether the service log events are saved to the service log file (accessible using the [Log] tab).
        /// </summary>
        protected override bool IsLogToFile()
        {
            return true;
        }

        /// <summary>
        /// Can be used to decide whether the service allows multi-client connections at the same time. This is an advanced feature.
        /// </summary>
        protected virtual bool IsMultiClientSupported()
        {
            return false;
        }

        /// <summary>
        /// This event is called if a configuration value updated, for example using the Internet interface.
        /// </summary>
        /// <param name="type">The kind of update.</param>
        protected override void HandleUpdated2(OzUpdateEventType type)
        {
            // A configuration change drops all clients before the subclass hook runs, so clients
            // must reconnect and are served under the new settings.
            disconnectNetworkClients();

            HandleUpdated3(type);
        }

        /// <summary>
        /// This event is called after a configuration value updated, for example using the Internet interface.
        /// </summary>
        /// <param name="type">The kind of update.</param>
        protected virtual void HandleUpdated3(OzUpdateEventType type)
        {
        }

        /// <summary>
        /// You can use this method to customize the ever-visible LED indicator in the course navigator or the title bar.
        /// The key to change an ever-visible LED is to override this method and return a LED object (for example, OzGPC_Led_Rect).
        /// </summary>
        public override OzGPC GetStatusIndicatorLed()
        {
            return new OzGPC_ClientConnectionStatusIndicationLed(this);
        }

        /// <summary>
        /// Disconnects clients that are currently connected (should be called before a configuration change that requires reconnection.
        /// </summary>
        internal void disconnectNetworkClients()
        {
            // Take a snapshot of the client list and disconnect all clients.
            List<OzP> disposables;
            // Copy the list under the lock and disconnect outside it. Conn_OnDisconnected removes
            // entries from ClientConnections and takes the same lock, so iterating the live list
            // could see it change during the loop.
            lock (ClientConnections)
            {
                disposables = ClientConnections.ToList();
            }

            // Log only when there was something to disconnect, so an empty service writes no
            // notice on every update.
            if (disposables.Count > 0)
            {
                OzLogger.Log(this.LogSource, LogLevel.Notice, "Disconnecting previously connected clients.");
            }

            foreach (var item in disposables)
            {
                item.Disconnect();
            }
        }

        /// <summary>
        /// Determines whether the client connection should be allowed when a client tries to connect.
        /// </summary>
        /// <param name="p">The connecting client.</param>
        /// <param name="userErrorMessage">The error message shown to the user if the connection is refused.</param>
        public virtual bool CanClientConnect(OzP p, out string userErrorMessage)
        {
            userErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Register the client connection.
        /// </summary>
        /// <param name="conn">The connected client.</param>
        public virtual void RegisterClientConnection(OzP conn)
        {
            OzLogger.Log(this.LogSource, LogLevel.Notice, "Client connected. " + conn.LayerBelowToTheBottom.RemoteEndPoint.ToString());

            // In single-client mode, every existing client is dropped before the new one is added.
            // The new connection is not yet in the list, so it survives; calling this after the
            // Add would disconnect it too.
            if (!IsMultiClientSupported())
            {
                disconnectNetworkClients();
            }

            lock (ClientConnections)
            {
                // A connection registered twice returns here before subscribing again, so its
                // event handlers are never attached twice and listeners are not notified twice.
                if (ClientConnections.Contains(conn))
                {
                    return;
                }
                ClientConnections.Add(conn);
            }

            // Subscribe only after the connection is in the list, so a disconnect event always
            // finds an entry to remove.
            subscribeForConnEvents(conn);

            // Update the list of connected clients
            updateConnectedClientList();

            OnClientConnected.Raise(this, new OzEventArgs<OzP>(conn));

            // Update the client connection count.
            updateClientConnectionCount();

            HandleClientConnected(conn);
        }

        private void Conn_OnDisconnected(object sender, OzConnEventArgs e)
        {
            OzP conn = (OzP)sender;
            OzLogger.Log(this.LogSource, LogLevel.Notice, "Client disconnected. " + conn.LayerBelowToTheBottom.RemoteEndPoint.ToString());
            // Detach first so this connection raises no further data or submit callbacks into the
            // service while it is being removed.
            unsubscribeForConnEvents(conn);

            lock (ClientConnections)
            {
                // Remove is a no-op if the connection was never registered, so a stray disconnect
                // only refreshes the display.
                ClientConnections.Remove(conn);
            }

            // Update the list of connected clients
            updateConnectedClientList();
            updateClientConnectionCount();

            OnClientDisconnected.Raise(this, new OzEventArgs<OzP>(conn));

            HandleClientDisconnected(conn);
        }

        private void updateClientConnectionCount()
        {
            OzP firstClient = null;
            int c;
            // Count and first client are read under one lock so the status text cannot name a
            // client from a different list state.
            lock (ClientConnections)
            {
                c = ClientConnections.Count;
                if (c == 1)
                {
                    firstClient = ClientConnections[0];
                }
            }

            // For example, 0 clients gives "No clients are connected." and 3 gives "3 clients are
            // connected."; a single client is shown by its remote endpoint.
            if (c == 0)
            {
                LastAction = "No clients are connected.";
            }
            else if (c == 1)
            {
                LastAction = "Client connected. " + firstClient.RemoteEndPoint;
            }
            else
            {
                LastAction = c.ToString() + " clients are connected.";
            }
        }

        /// <summary>
        /// This event is triggered to indicate that a client is connected to the service.
        /// </summary>
        public event EventHandler<OzEventArgs<OzP>> OnClientConnected;

        /// <summary>
        /// This event is triggered to indicate that a client is disconnected from the service.
        /// </summary>
        public event EventHandler<OzEventArgs<OzP>> OnClientDisconnected;

        private void subscribeForConnEvents(OzP conn)
        {
            conn.OnDisconnected += Conn_OnDisconnected;
            conn.OnDataReceived += Conn_OnDataReceived;
            conn.OnSubmitSuccessful += Conn_OnSubmitSuccessful;
            conn.OnSubmitFailed += Conn_OnSubmitFailed;
        }

        private void unsubscribeForConnEvents(OzP conn)
        {
            conn.OnDisconnected -= Conn_OnDisconnected;
            conn.OnDataReceived -= Conn_OnDataReceived;
            conn.OnSubmitSuccessful -= Conn_OnSubmitSuccessful;
            conn.OnSubmitFailed -= Conn_OnSubmitFailed;
        }

        /// <summary>
        /// Returns the first connected client, or null if no client is connected.
        /// </summary>
        protected virtual OzP GetFirstAvailableClientForDelivery()
        {
            lock (ClientConnections)
            {
                if (ClientConnections.Count == 0)
                {
                    return null;
                }
                // The list keeps registration order, so index 0 is the earliest connection still
                // registered. In single-client mode it is the only one.
                return ClientConnections[0];
            }
        }

        /// <summary>
        /// Number of current client connections
        /// </summary>
        public int ConnectedClientCount()
        {
            lock (ClientConnections)
            {
                return ClientConnections.Count;
            }
        }

        /// <summary>
        /// Handles the event when the connection goes up and a client connects.
        /// </summary>
        protected virtual void HandleClientConnected(OzP p)
        {
        }

        /// <summary>
        /// Handles the event when the connection goes down and a client disconnects.
        /// </summary>
        protected virtual void HandleClientDisconnected(OzP p)
        {
        }

        /// <summary>
        /// Returns a list of general control items that lists all the control items that should appear on the "Control Table"
        /// tab of the user control. Override this method to extend the list with your custom content.
        /// </summary>
        /// <param name="r">The request parameters.</param>
        public override List<OzControlTableItem> GetControlTableItems(OzHttpRequestParams r)
        {
            List<OzControlTableItem> items = base.GetControlTableItems(r);
            items.Add(getConnectedClientList());
            return items;
        }

        private OzControlTableItem getConnectedClientList()
        {
            // Rebuilt on every request so the Control Table shows the clients connected at that
            // moment.
            updateConnectedClientList();
            return new OzControlTableItem()
            {
                Section = "Connected clients",
                Label = connectedClients
            };
        }

        private void updateConnectedClientList()
        {
            // The list control is recreated if it was disposed, since the control table may have
            // released the previous instance.
            if (connectedClients == null || connectedClients.IsDisposed)
            {
                connectedClients = new OzGPC_List();
                connectedClients.ItemDistance = "3px";
            }

            connectedClients.Clear(false);
            // Items are added while holding the lock so the displayed list matches a single
            // consistent state of ClientConnections.
            lock (ClientConnections)
            {
                foreach (OzP client in ClientConnections)
                {
                    OzGPC item = convertClientToControlTableItem(client);
                    connectedClients.Add(item);
                }
            }

            connectedClients.Refresh();
        }

        private OzGPC convertClientToControlTableItem(OzP client)
        {
            return new OzGPC_Label(client.RemoteEndPoint);
        }
        #region Events

        /// <summary>
        /// Two-way data transfer events like received messages (if using ASYNC mode) and delivery feedbacks (if using ASYNC mode) call this method.
        /// </summary>
        /// <param name="sender">The client connection.</param>
        /// <param name="e">The transferred data.</param>
        private void Conn_OnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            handleOnDataReceived(sender, e);
        }

        /// <summary>
        /// The default implementation tags received messages and delivery tasks with the remote endpoint
        /// and forwards them for delivery.
        /// </summary>
        /// <param name="sender">The client connection.</param>
        /// <param name="e">The transferred data.</param>
        protected virtual void handleOnDataReceived(object sender, OzPDUTransferEventArgs e)
        {
            if (Config.CanLogMessagingEvents)
            {
                OzLogger.Log(this.LogSource, LogLevel.Notice, "Received: " + e.PDU.ToString());
            }

            // The endpoint tag comes from the protocol carried in the event arguments, not from
            // the sender object.
            OzP p = e.Protocol;

            // A plain message is wrapped in a new delivery task; a received delivery task is
            // forwarded as is. Both carry the "RemoteEndpoint" tag, and any other PDU type is
            // ignored.
            if (e.PDU is OzMessage)
            {
                OzMessage omsg = e.PDU as OzMessage;
                omsg.Tags.AddTag("RemoteEndpoint", p.RemoteEndPoint.ToString());

                OzMessageDeliveryTask task = new OzMessageDeliveryTask(omsg);
                Msg.Out(task);
                return;
            }

            if (e.PDU is OzMessageDeliveryTask)
            {
                OzMessageDeliveryTask task = e.PDU as OzMessageDeliveryTask;
                task.Message.Tags.AddTag("RemoteEndpoint", p.RemoteEndPoint.ToString());
                Msg.Out(task);
                return;
            }
        }

        private void Conn_OnSubmitFailed(object sender, OzPDUTransferEventArgs e)
        {
            handleOnSubmitFailed(e);
        }

        protected virtual void handleOnSubmitFailed(OzPDUTransferEventArgs e)
        {
        }

        private void Conn_OnSubmitSuccessful(object sender, OzPDUTransferEventArgs e)
        {
            handleOnSubmitSuccessful(e);
        }

        /// <summary>
        /// Called when a submission to a client succeeded. The default implementation does nothing.
        /// </summary>
        /// <param name="e">The transferred data.</param>
        protected virtual void handleOnSubmitSuccessful(OzPDUTransferEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Returns tabs that the end user can access from the program interface.
        /// </summary>
        public override List<OzProvidedTabPage> GetTabs(OzHttpRequestParams r)
        {
            return base.GetTabs(r);
        }

        /// <summary>
        /// Creates a gateway with no name. The name of the gateway can be set using
        /// the Name property.
        /// </summary>
        public OzC_NetworkUserBase() : base()
        {
        }

        /// <summary>
        /// Creates a gateway with the specified name.
        /// </summary>
        /// <param name="userName">The name of the gateway.</param>
        public OzC_NetworkUserBase(string userName) : this()
        {
            this.Name = userName;
        }

        /// <summary>
        /// Sealed so subclasses cannot skip creating ClientConnections. They extend initialization
        /// through PerformInitLoadedOrCreated1, which runs after the list exists.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The list is created here rather than in a constructor, so it exists for both loaded
            // and newly created instances. It is also the lock object, so it must exist before any
            // connection code runs.
            ClientConnections = new List<OzP>();
            // Sets the initial status to "No clients are connected."
            updateClientConnectionCount();
            PerformInitLoadedOrCreated1(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated1(OzCreateAction createAction)
        {

        }
    }
}
