/*
 * Holds the account's connection-management state: plain auto-properties for the enable flag, the
 * mode and the desired state, plus ConnectionState, whose setter raises exactly one lifecycle
 * event per real change. Connect, Disconnect and ConnectionLost only switch availability. Logout
 * additionally drops the desire to connect and detaches every session.
 */
using Ozeki;
using System;

namespace Ozeki
{
    partial class OzChatAccount : IOzConnectionManagement
    {
        public OzEnabledType Enabled { get; set; }

        public OzConnectionMode ConnectionMode { get; set; }

        public OzDesiredConnectionState DesiredConnectionState { get; set; }

        public string ConnectionStateInfo { get; set; }

        /// <summary>
        /// Called from InitLoadedOrCreated. These properties are not data members, so every load
        /// starts from these values: Disconnected, not wanting a connection, Automatic and
        /// Disabled.
        /// </summary>
        private void setupConnectionManagement()
        {
            _connectionState = OzConnectionState.Disconnected;
            DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            ConnectionMode = OzConnectionMode.Automatic;
            Enabled = OzEnabledType.Disabled;
        }

        [OzA_List("ConnectionState", Label = "On", Type = typeof(OzGPC_ConnectionStatusIndicationLed), Order = 10)]
        [OzA_Details_ControlTable("ConnectionState", Section = "Identification")]
        public OzConnectionState ConnectionState
        {
            get { return _connectionState; }
            // Writing the current value returns early, so OnPropertyChanged and the connection
            // events fire only on transitions. Example: setting Disconnected twice in a row raises
            // OnDisconnected once.
            set
            {
                if (_connectionState == value)
                    return;
                _connectionState = value;
                CallOnPropertyChanged("ConnectionState");
                callEvents();
            }
        }

        /// <summary>
        /// Maps the new state to one of the four lifecycle events. Any other value raises nothing.
        /// </summary>
        private void callEvents()
        {
            switch(_connectionState.Get)
            {
                case OzConnectionState.Connecting:
                    CallOnConnecting();
                    break;
                case OzConnectionState.Connected:
                    CallOnConnected();
                    break;
                case OzConnectionState.Disconnecting:
                    CallOnDisconnecting();
                    break;
                case OzConnectionState.Disconnected:
                    CallOnDisconnected();
                    break;
            }

        }

        public void Connect()
        {
            GoAvailable();
        }

        /// <summary>
        /// Has the same effect as Disconnect: the account's availability is marked unavailable.
        /// </summary>
        public void ConnectionLost(string reason = "")
        {
            GoUnavailable();
        }


        public void Disconnect(string reason = "")
        {
            GoUnavailable();
        }

        /// <summary>
        /// Calls GoUnavailable only while Connected. The state is then forced to Disconnected and
        /// saved with desired state Disconnected, which makes chatnetwork_StartLogin ignore later
        /// network connections.
        /// </summary>
        public void Logout()
        {
            if (ConnectionState == OzConnectionState.Connected)
                GoUnavailable();

            DesiredConnectionState = OzDesiredConnectionState.Disconnected;
            this.ConnectionState = OzConnectionState.Disconnected;
            OzChatAccountManager.Instance.UpdateItem(this);
            diconnectAllSessions();
        }

        public void ClearPassword()
        {
            Password = null;
        }
    }
}
