namespace Ozeki
{
    /// <summary>Connection management mode.</summary>
    public enum OzConnectionManagementMode : byte
    {
        /// <summary>Not managed</summary>
        [OzA_NiceTypeName("Not managed")]
        NotManaged = 0x00,

        /// <summary>Keep connection ready for communication</summary>
        [OzA_NiceTypeName("Keep connection")]
        KeepConnection = 0x01,

        /// <summary>Keep connection and maintain it by sending a "ping" from time to time</summary>
        [OzA_NiceTypeName("Keep connection and send keepalive")]
        KeepConnectionAndPing = 0x02,
        /// <summary>
        /// Made and dropped on demand.
        /// </summary>
        [OzA_NiceTypeName("Dynamic")]
        Dynamic = 0x03
    }
}
