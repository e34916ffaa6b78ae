namespace Ozeki
{
    /// <summary>
    /// Connection states as plain enum values; the numbers are those of OzConnectionState, so
    /// (byte)ConnectionState.Connected compares with it.
    /// </summary>
    public enum ConnectionState : byte
    {
        Disconnected = 0,
        Connected = 1,
        Connecting = 2,
        Disconnecting = 3,
        Unknown = 4
    }
}
