namespace Ozeki
{
    /// <summary>Connection mode.</summary>
    public enum OzConnectionMode : byte
    {
        /// <summary>Connection-less connection.</summary>
        [OzA_NiceTypeName("ConnectionLess")]
        ConnectionLess = 0x00,

        /// <summary>Connection-oriented connection.</summary>
        [OzA_NiceTypeName("ConnectionOriented")]
        ConnectionOriented = 0x01
    }
}
