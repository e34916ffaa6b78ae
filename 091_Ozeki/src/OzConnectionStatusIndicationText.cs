namespace Ozeki
{
    /// <summary>
    /// This class is used to provide a string constants for connection state change events such as OzP_Session. OnAvailabilityChanged.
    /// </summary>
    public class OzConnectionStatusIndicationText
    {
        /// <summary>
        /// These texts must match the literal strings in OzConnectionState.GetString, because the
        /// LED switches on them.
        /// </summary>
        public const string CONNECTED = "Connected";
        public const string CONNECTING = "Connecting";
        public const string DISCONNECTING = "Disconnecting";
        public const string DISCONNECTED = "Disconnected";
        public const string AWAY = "Away";
    }
}
