namespace Ozeki
{
    /// <summary>Connection history.</summary>
    public enum OzConnectionHistory : byte
    {
        /// <summary>Never seen</summary>
        [OzA_NiceTypeName("Never seen")]
        NeverSeen = 0x00,

        /// <summary>Seen</summary>
        [OzA_NiceTypeName("Seen")]
        Seen = 0x01
    }
}
