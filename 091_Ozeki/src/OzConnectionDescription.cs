namespace Ozeki
{
    /// <summary>
    /// Plain holder of connection attributes. The parameterless constructor sets nothing, so every
    /// field keeps its type default until the caller assigns it.
    /// </summary>
    public class OzConnectionDescription
    {
        /// <summary>
        /// A parameter describing the reliability of the connection. If SingleConnectionWithReceiveConfirm or TCP, then the connection is reliable; if SingleConnectionWithoutReceiveConfirm or UDP, then
        /// the connection is falliable/unrealiable.
        /// </summary>
        public OzConnectionReliability ConnectionReliability;

        /// <summary>
        /// Left at its default value unless the caller sets it.
        /// </summary>
        public OzConnectionHistory ConnectionHistory;

        /// <summary>
        /// Describes the connection mode for the connection; this particular value is only meaningful for connections that can either be client or server. In the case of servers or clients, this will be set to N/A.
        /// </summary>
        public OzConnectionMode ConnectionMode;

        /// <summary>
        /// The desired connection state (connected or disconnected) for this connection. Supports only two values; either connected or disconnected. For auto connection management, the connection will automatically connect when this is set to connected, and automatically disconnect when set to disconnected.
        /// </summary>
        public OzDesiredConnectionState DesiredState;

        /// <summary>
        /// Defines the connection state(connecting, connected, disconnecting, disconnected,unknown) for the Protocol Pipeline. 
        /// </summary>
        public OzConnectionState ConnectionState;

        /// <summary>
        /// Describes how the connection is being used. For OzP_Session, it is either Auto or Manual. For server-side connections it is N/A.
        /// </summary>
        public OzConnectionManagementMode ConnectionManagementMode;

        /// <summary>
        /// Describes how the connection has been setup (configured in Communicator.exe or only from code)
        /// </summary>
        public OzConnectionSetupType ConnectionSetupType;

        /// <summary>
        /// The public key of the secure tunnel, if the connection is setup in a secure method. Otherwise it is an empty string.
        /// </summary>
        public string PublicKey;

        /// <summary>
        /// Unassigned by this class, so it stays null until the caller sets it.
        /// </summary>
        public string RemoteEndpoint;

        public OzConnectionDescription()
        {
        }
    }
}
